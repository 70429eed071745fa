/*
 * Three-input variant of IValueProvider: computes a TValue from a T, a Y and an X.
 */
namespace JalmeNia.Common.ValueProviders.Interfaces
{
    public interface IValueProvider<T, Y, X, TValue>
    {
        TValue Provide(T tItem, Y yItem, X xItem);
    }
}
