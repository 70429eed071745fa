using System.Collections.Generic;
using System.Linq;
using JalmeNia.BimCore.Filtering.ParameterFilters;
using JalmeNia.Common.Filtering.Interfaces;

namespace JalmeNia.CommonControls.Filtering.Implementations.Persistance
{
    public static class PersitedFilterWithBooleanOperationManager<TElement, TParameter>
    {
        /// <summary>
        /// The filter of the available rule kind that the stored rule names, for the stored value;
        /// null when no available kind has that name.
        /// </summary>
        public static IFilter<TElement> ConvertToParameterValueFilter(List<IFilterBy<TElement, TParameter, object>> availableFilters, PersitedFilterWithBooleanOperation persistedFilter)
        {
            var filterBy = availableFilters.FirstOrDefault(f => f.Name == persistedFilter.FilterName);
            return filterBy?.WithValue(persistedFilter.Value);
        }
    }
}
