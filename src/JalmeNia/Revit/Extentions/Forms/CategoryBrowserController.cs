using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace JalmeNia.Revit.Extentions.Forms
{
    /// <summary>
    /// Gives a CategoryBrowserForm the element types of a category loaded in a document.
    /// </summary>
    public class CategoryBrowserController
    {
        public IEnumerable<ElementType> GetTypes(Document document, ElementId categoryId)
        {
            return new FilteredElementCollector(document).OfCategoryId(categoryId).WhereElementIsElementType().OfType<ElementType>();
        }
    }
}
