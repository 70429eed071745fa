/*
 * Contract that computes a TValue from a single T input item.
 */
namespace JalmeNia.Common.ValueProviders.Interfaces
{
    public interface IValueProvider<T, TValue>
    {
        TValue Provide(T item);
    }
}
