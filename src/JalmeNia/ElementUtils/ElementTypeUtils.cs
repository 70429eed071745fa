using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace JalmeNia.ElementUtils
{
    public static class ElementTypeUtils
    {
        /// <summary>
        /// The element's type (e.g. a family instance's symbol); null for an element without one.
        /// </summary>
        public static Element GetObjectTypeAsElement(this Element element)
        {
            return element.Document.GetElement(element.GetTypeId());
        }

        public static IEnumerable<FamilySymbol> Symbols(this Family family)
        {
            return family.GetFamilySymbolIds().Select(id => family.Document.GetElement(id)).OfType<FamilySymbol>();
        }
    }
}
