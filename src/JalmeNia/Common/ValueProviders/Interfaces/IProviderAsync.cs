/*
 * Asynchronous counterpart of IProvider: Provide returns a Task that completes with T.
 */
using System.Threading.Tasks;

namespace JalmeNia.Common.ValueProviders.Interfaces
{
    public interface IProviderAsync<T>
    {
        Task<T> Provide();
    }
}
