/*
 * Extends IProvider with a readable and writable Message string alongside the value.
 */
namespace JalmeNia.Common.ValueProviders.Interfaces
{

    public interface IProviderWithMessage<T> : IProvider<T>
    {

        public string Message { get; set; }
    }
}
