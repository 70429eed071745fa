using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace JalmeNia.ElementUtils
{
    public static class CollectorUtils
    {
        public static Element GetElement(Document document, long id)
        {
            return document.GetElement(new ElementId(id));
        }

        /// <summary>
        /// All elements of the document that are of the given Revit class (or derive from it).
        /// </summary>
        public static List<Element> GetElementsOfCategoryClass(Document document, Type type)
        {
            return new FilteredElementCollector(document).OfClass(type).ToList();
        }
    }
}
