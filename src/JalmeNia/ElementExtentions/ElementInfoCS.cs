using System.Collections.Generic;
using System.Data;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;

namespace JalmeNia.ElementExtentions {
	/// <summary>
	/// An element as a grid row: equal to another for the same element of the same document.
	/// </summary>
	public class ElementInfoCS {
		public Element Element { get; }
		/// <summary>True for an element that must not be changed (e.g. from a linked document).</summary>
		public bool ReadOnly { get; set; }
		/// <summary>The MEP space the element is in (the element itself for a space); only looked up when asked for.</summary>
		public Space Space { get; }
		public string SpaceNumber => Space?.Number;

		public ElementInfoCS(Element element) : this(element, false) {
		}

		public ElementInfoCS(Element element, bool findSpace) {
			Element = element;
			if (findSpace) {
				Space = element as Space ?? (element as FamilyInstance)?.Space;
			}
		}

		public override bool Equals(object obj) {
			return obj is ElementInfoCS other && other.Element.Document == Element.Document && other.Element.Id == Element.Id;
		}

		public override int GetHashCode() {
			return Element.Id.GetHashCode();
		}

		/// <summary>
		/// Rows "FamilyTypeName", "TypeName", "Index" (row number) and "Element", in list order or sorted by name.
		/// </summary>
		public static DataTable GetElementsData(List<Element> elements, bool sortByName) {
			DataTable table = new DataTable();
			table.Columns.Add("FamilyTypeName", typeof(string));
			table.Columns.Add("TypeName", typeof(string));
			table.Columns.Add("Index", typeof(int));
			table.Columns.Add("Element", typeof(Element));
			IEnumerable<Element> ordered = sortByName ? elements.OrderBy(GetFamilyTypeName) : elements;
			int index = 0;
			foreach (Element element in ordered) {
				table.Rows.Add(GetFamilyTypeName(element), element.Name, index++, element);
			}
			return table;
		}

		private static string GetFamilyTypeName(Element element) {
			string familyName = (element as ElementType)?.FamilyName;
			return string.IsNullOrEmpty(familyName) ? element.Name : familyName + ": " + element.Name;
		}

		/// <summary>
		/// The horizontal direction from the instance into its space (or room): its facing orientation or the opposite one,
		/// whichever points to the space's location point; null when the instance is in none.
		/// </summary>
		public static XYZ GetVector2SpaceElement(FamilyInstance familyInstance, bool useRoom) {
			SpatialElement spatialElement = useRoom ? familyInstance.Room : familyInstance.Space;
			XYZ target = (spatialElement?.Location as LocationPoint)?.Point;
			XYZ point = (familyInstance.Location as LocationPoint)?.Point;
			if (target == null || point == null) {
				return null;
			}
			XYZ toSpace = new XYZ(target.X - point.X, target.Y - point.Y, 0);
			if (toSpace.IsZeroLength()) {
				return null;
			}
			XYZ facing = new XYZ(familyInstance.FacingOrientation.X, familyInstance.FacingOrientation.Y, 0).Normalize();
			if (facing.IsZeroLength()) {
				return toSpace.Normalize();
			}
			return facing.DotProduct(toSpace) < 0 ? facing * (-1) : facing;
		}
	}
}
