/*
 * Contract for anything that produces a T value without taking any input.
 */
namespace JalmeNia.Common.ValueProviders.Interfaces
{

    public interface IProvider<T>
    {
        T Provide();
    }
}
