/*
 * Pairs two Revit elements, a related one and an inserted one, through settable properties; the
 * class has no other logic.
 */
using Autodesk.Revit.DB;

namespace JalmeNia.ElementExtentions.StorageClasses {
	public class InsertedElementDataItem {
		public Element RelatedElement { get; set; }
		public Element InsertedElement { get; set; }

		public InsertedElementDataItem() {
		}
	}
}
