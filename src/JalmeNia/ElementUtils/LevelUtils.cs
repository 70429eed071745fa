using System.Linq;
using Autodesk.Revit.DB;

namespace JalmeNia.ElementUtils
{
    public static class LevelUtils
    {
        /// <summary>
        /// The element's level; for an element hosted without one, the highest level at or below its insertion point.
        /// </summary>
        public static Level GetLevel(this Element element)
        {
            if (element.Document.GetElement(element.LevelId) is Level level)
            {
                return level;
            }
            XYZ point = element.GetLocationPointPoint();
            if (point == null)
            {
                return null;
            }
            return new FilteredElementCollector(element.Document).OfClass(typeof(Level)).Cast<Level>()
                .Where(l => l.Elevation <= point.Z + 1e-9).OrderByDescending(l => l.Elevation).FirstOrDefault();
        }
    }
}
