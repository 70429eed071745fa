/*
 * Filters Revit picking: an element passes by its category, and every reference passes or fails by
 * one flag given at construction.
 */
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using JalmeNia.Utilities.Extensions;

namespace JalmeNia.ElementUtils.SelectionFilter
{
    /// <summary>
    /// Allows picking elements of the given categories only.
    /// </summary>
    public class ElementCategoryFilter : ISelectionFilter
    {
        private readonly BuiltInCategory[] _categories;
        private readonly bool _allowReference;

        public ElementCategoryFilter(BuiltInCategory[] categories, bool allowReference)
        {
            _categories = categories;
            _allowReference = allowReference;
        }

        public bool AllowElement(Element element)
        {
            // An element without a category is refused. Otherwise the IntOrLong value of its
            // category id is compared with the numeric value of each given BuiltInCategory.
            return element.Category != null && _categories.Any(c => element.Category.Id.IntOrLong() == (long)c);
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            // Gives the same answer for every reference, whatever element it belongs to.
            return _allowReference;
        }
    }
}
