namespace JalmeNia.CommonControls.Filtering.Implementations.Persistance
{
    /// <summary>
    /// A stored rule: the name of the rule kind (IFilterBy.Name) and its value.
    /// </summary>
    public class PersitedFilterWithBooleanOperation
    {
        public string FilterName { get; set; }

        public object Value { get; set; }
    }
}
