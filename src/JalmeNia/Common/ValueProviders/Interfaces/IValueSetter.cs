/*
 * Writes a TValue into a T item and reports the outcome as a bool.
 */
namespace JalmeNia.Common.ValueProviders.Interfaces
{
    public interface IValueSetter<T, TValue> 
    {
        bool SetValue(T item, TValue value);
    }
}
