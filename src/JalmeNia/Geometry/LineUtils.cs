using Autodesk.Revit.DB;

namespace JalmeNia.Geometry;

public static class LineUtils {
  public static Line NewLineUnbound(XYZ origin, XYZ direction) {
    return Line.CreateUnbound(origin, direction);
  }

  /* Bound lines: same end points in the same order (as LineComparer hashes them).
     Unbound lines: same direction and each origin on the other line. */
  public static bool AreLinesEqual(Line line1, Line line2) {
    if (ReferenceEquals(line1, line2)) return true;
    if (line1 == null || line2 == null || line1.IsBound != line2.IsBound) return false;
    if (line1.IsBound) {
      // Reversed lines (ends swapped) count as different.
      return line1.GetEndPoint(0).IsAlmostEqualTo(line2.GetEndPoint(0)) && line1.GetEndPoint(1).IsAlmostEqualTo(line2.GetEndPoint(1));
    }
    XYZ offset = line2.Origin - line1.Origin;
    // A zero cross product puts the offset along the direction, so each origin lies on the other
    // line. Opposite directions count as different.
    return line1.Direction.IsAlmostEqualTo(line2.Direction) && offset.CrossProduct(line1.Direction).IsZeroLength();
  }
}
