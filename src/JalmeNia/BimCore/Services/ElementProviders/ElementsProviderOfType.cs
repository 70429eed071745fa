/*
 * Supplies Revit elements for any document passed in, by handing the System.Type fixed at
 * construction to CollectorUtils.GetElementsOfCategoryClass.
 */
using Autodesk.Revit.DB;
using JalmeNia.Common.ValueProviders.Interfaces;
using JalmeNia.ElementUtils;

using System.Collections.Generic;

namespace JalmeNia.BimCore.Services.ElementProviders
{
    public class ElementsProviderOfType : IValueProvider<Document, List<Element>>
    {
        /// <summary>
        /// Set only by the constructor and not checked, so a null type reaches the collector call
        /// unchanged.
        /// </summary>
        private System.Type _type;
        public ElementsProviderOfType(System.Type type)
        {
            _type = type;
        }

        public List<Element> Provide(Document doc)
        {
            return CollectorUtils
                .GetElementsOfCategoryClass(doc, _type);
        }
    }
}
