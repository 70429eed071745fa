using Autodesk.Revit.DB;

namespace JalmeNia.Geometry;

public static class CurveUtils {
  /* index 0 = start, 1 = end; throws for an unbound curve */
  public static XYZ GetEndPoint(Curve curve, int index) {
    return curve.GetEndPoint(index);
  }
}
