using JalmeNia.Common.Filtering.Interfaces;

namespace JalmeNia.BimCore.Filtering.ParameterFilters
{
    /// <summary>
    /// A kind of rule on one parameter of an element; WithValue gives the filter of that rule for
    /// one value.
    /// </summary>
    public interface IFilterBy<TElement, TParameter, TValue>
    {
        string Name { get; }

        IFilter<TElement> WithValue(TValue value);
    }
}
