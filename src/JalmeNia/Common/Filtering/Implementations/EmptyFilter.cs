/*
 * Implements IFilter with a result that ignores the element entirely, so even null passes.
 */
using JalmeNia.Common.Filtering.Interfaces;

namespace JalmeNia.Common.Filtering.Implementations
{
    /// <summary>
    /// Passes every element.
    /// </summary>
    public class EmptyFilter<TElement> : IFilter<TElement>
    {
        public bool IsPassing(TElement element)
        {
            return true;
        }
    }
}
