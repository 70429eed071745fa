/*
 * A one-method test of whether an element passes a filter.
 */
namespace JalmeNia.Common.Filtering.Interfaces
{
    public interface IFilter<TElement>
    {
        bool IsPassing(TElement element);
    }
}
