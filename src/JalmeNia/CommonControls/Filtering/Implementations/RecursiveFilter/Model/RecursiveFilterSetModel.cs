using System.Collections.Generic;
using JalmeNia.Common.Filtering.Model;
using JalmeNia.CommonControls.Filtering.Implementations.Persistance;

namespace JalmeNia.CommonControls.Filtering.Implementations.RecursiveFilter.Model
{
    /// <summary>
    /// A set of persisted rules and nested sets, combined by BooleanOperation.
    /// </summary>
    public class RecursiveFilterSetModel
    {
        public FilterBooleanOperation BooleanOperation { get; set; }

        public List<PersitedFilterWithBooleanOperation> Filters { get; set; } = new List<PersitedFilterWithBooleanOperation>();

        public List<RecursiveFilterSetModel> RecursiveSets { get; set; }
    }
}
