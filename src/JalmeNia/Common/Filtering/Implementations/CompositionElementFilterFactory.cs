/*
 * Builds filters that combine child filters with AND or OR. Construct is implemented explicitly,
 * so it can only be called through the IFactory interface. It returns a new private
 * CompositionFilter that holds the operation. Callers then add child filters to its Filters list.
 * IsPassing reads that list on every call, so filters added after construction also count.
 */
using System.Collections.Generic;
using System.Linq;
using JalmeNia.Common.Filtering.Interfaces;
using JalmeNia.Common.Filtering.Model;
using JalmeNia.Repository.Data.Factory.Interfaces;

namespace JalmeNia.Common.Filtering.Implementations
{
    public class CompositionElementFilterFactory<TElement> : IFactory<ICompositionFilter<TElement>, FilterBooleanOperation>
    {
        ICompositionFilter<TElement> IFactory<ICompositionFilter<TElement>, FilterBooleanOperation>.Construct(FilterBooleanOperation operation)
        {
            return new CompositionFilter(operation);
        }

        /// <summary>
        /// AND passes an element that every filter passes, OR one that any filter passes; with no
        /// filters both pass everything.
        /// </summary>
        private class CompositionFilter : ICompositionFilter<TElement>
        {
            private readonly FilterBooleanOperation _operation;

            public CompositionFilter(FilterBooleanOperation operation)
            {
                _operation = operation;
            }

            public IList<IFilter<TElement>> Filters { get; } = new List<IFilter<TElement>>();

            public bool IsPassing(TElement element)
            {
                // An empty list passes the element for both And and Or.
                if (Filters.Count == 0)
                {
                    return true;
                }

                // Any operation other than And is treated as Or. All stops at the first failing
                // filter, and Any stops at the first passing one.
                return _operation == FilterBooleanOperation.And
                    ? Filters.All(f => f.IsPassing(element))
                    : Filters.Any(f => f.IsPassing(element));
            }
        }
    }
}
