using System.Collections.Generic;

namespace JalmeNia.Common.Filtering.Interfaces
{
    /// <summary>
    /// A filter made of other filters, combined by one boolean operation.
    /// </summary>
    public interface ICompositionFilter<TElement> : IFilter<TElement>
    {
        IList<IFilter<TElement>> Filters { get; }
    }
}
