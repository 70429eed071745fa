/*
 * Turns a persisted tree of filter rules into a live composite filter. Each set model becomes a
 * composition built for its boolean operation, holding its converted filters followed by one
 * nested composition per child set, built recursively.
 */
using JalmeNia.Common.Filtering.Interfaces;
using JalmeNia.Common.Filtering.Model;
using JalmeNia.BimCore.Filtering.ParameterFilters;
using System;
using System.Collections.Generic;
using JalmeNia.Repository.Data.Factory.Interfaces;
using JalmeNia.Common.Filtering.Implementations;
using JalmeNia.CommonControls.Filtering.Implementations.Persistance;

namespace JalmeNia.CommonControls.Filtering.Implementations.RecursiveFilter.Model
{
    public static class RecursiveFilteringRulesConverterToFilter<TElement, TParameter>
    {
        public static IFilter<TElement> ConstructRecursiveFilter(RecursiveFilterSetModel model, List<IFilterBy<TElement, TParameter, object>> availableFilters, ICompositionFilter<TElement> filterComposition = null)
        {
            try
            {
                filterComposition = ((IFactory<ICompositionFilter<TElement>, FilterBooleanOperation>)new CompositionElementFilterFactory<TElement>()).Construct(model.BooleanOperation);

                foreach (var persistedFilter in model.Filters)
                {
                    var parameterValueFilter = PersitedFilterWithBooleanOperationManager<TElement, TParameter>
                        .ConvertToParameterValueFilter(availableFilters, persistedFilter);

                    // Persisted filters the conversion returns as null are left out rather than
                    // failing the whole set.
                    if (parameterValueFilter != null)
                    {
                        filterComposition.Filters.Add(parameterValueFilter);
                    }
                }

                if (model.RecursiveSets != null)
                {
                    foreach (var recursiveFilterSetModel in model.RecursiveSets)
                    {
                        // A failing child returns an empty filter from its own catch, which is
                        // still added here, so its siblings are kept.
                        var recursiveSet = ConstructRecursiveFilter(recursiveFilterSetModel, availableFilters, filterComposition);

                        filterComposition.Filters.Add(recursiveSet);
                    }
                }

                return filterComposition;
            }
            catch (Exception)
            { }

            // Any exception at this level, such as a null Filters list, yields an empty filter
            // instead of propagating.
            return new EmptyFilter<TElement>();
        }
    }
}
