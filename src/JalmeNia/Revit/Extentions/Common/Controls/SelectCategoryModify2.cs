using System.Collections.Generic;
using Autodesk.Revit.UI;
using JalmeNia.ElementExtentions;
using JalmeNia.Utilities.Extensions;

namespace JalmeNia.Revit.Extentions.Common.Controls
{
    /// <summary>
    /// The categories an ElementBrowser shows, and whether elements of documents other than the
    /// active one are shown read-only.
    /// </summary>
    public class SelectCategoryModify2
    {
        private readonly UIApplication uiApp;
        private readonly bool linkedReadOnly;

        public SelectCategoryModify2(UIApplication uiApp, bool linkedReadOnly)
        {
            this.uiApp = uiApp;
            this.linkedReadOnly = linkedReadOnly;
        }

        /// <summary>
        /// Category id numbers; null shows every category.
        /// </summary>
        public HashSet<long> CategoryIds { get; set; }

        /// <summary>
        /// The elements of the categories, those of other documents marked read-only when asked.
        /// </summary>
        public List<ElementInfoCS> Select(IEnumerable<ElementInfoCS> elements)
        {
            var selected = new List<ElementInfoCS>();
            foreach (var e in elements)
            {
                if (e.Element?.Category == null || (CategoryIds != null && !CategoryIds.Contains(e.Element.Category.Id.IntOrLong())))
                    continue;
                if (linkedReadOnly && e.Element.Document.PathName != uiApp.ActiveUIDocument.Document.PathName)
                    e.ReadOnly = true;
                selected.Add(e);
            }
            return selected;
        }
    }
}
