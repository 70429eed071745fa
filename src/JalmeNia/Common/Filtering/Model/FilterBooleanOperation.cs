/*
 * Chooses how a composition filter combines its children: all or any.
 */
namespace JalmeNia.Common.Filtering.Model
{
    public enum FilterBooleanOperation
    {
        And,
        Or
    }
}
