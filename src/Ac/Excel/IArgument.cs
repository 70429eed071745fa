/*
 * Exposes a single read-only value of type T.
 */
namespace Ac.Excel
{
    public interface IArgument<T>
    {
        T Value { get; }
    }
}
