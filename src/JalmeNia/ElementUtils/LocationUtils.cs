using Autodesk.Revit.DB;

namespace JalmeNia.ElementUtils
{
    public static class LocationUtils
    {
        /// <summary>
        /// The insertion point of a point-based element; null for other elements.
        /// </summary>
        public static XYZ GetLocationPointPoint(this Element element)
        {
            return (element.Location as LocationPoint)?.Point;
        }
    }
}
