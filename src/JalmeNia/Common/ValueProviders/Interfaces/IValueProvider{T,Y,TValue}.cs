/*
 * Two-input variant of IValueProvider: computes a TValue from a T and a Y.
 */
namespace JalmeNia.Common.ValueProviders.Interfaces
{
    public interface IValueProvider<T, Y, TValue>
    {
        TValue Provide(T tItem, Y yItem);
    }
}
