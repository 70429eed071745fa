/*
 * Finds where two Revit lines cross. It computes the closest points of the two infinite lines,
 * then checks that these points coincide and lie within the bounds of each bound line.
 */
using Autodesk.Revit.DB;

namespace JalmeNia.Geometry;

public static class IntersectionUtils {
  private const double Tolerance = 1e-6;

  /* The point where two lines meet (bound lines only between their ends); null when parallel or skew */
  public static XYZ GetCurvesIntersectionPoint(Curve curve1, Curve curve2) {
    if (curve1 is not Line line1 || curve2 is not Line line2) {
      return null;
    }
    XYZ d1 = line1.Direction, d2 = line2.Direction, w = line1.Origin - line2.Origin;
    double b = d1.DotProduct(d2);
    // Line directions are unit vectors, so b is the cosine of the angle between them. For parallel
    // or opposite lines, 1 - b*b is near zero.
    double denominator = 1 - b * b;
    if (denominator < Tolerance) {
      return null;
    }
    double d = d1.DotProduct(w), e = d2.DotProduct(w);
    // Computes the parameters of the closest points. Example: a line from (0,0,0) along X and a
    // line from (2,-1,0) along Y give b=0, d=-2 and e=1, so t1=2 and t2=1, and both points are
    // (2,0,0).
    double t1 = (b * e - d) / denominator;
    double t2 = (e - b * d) / denominator;
    XYZ p1 = line1.Origin + d1 * t1;
    XYZ p2 = line2.Origin + d2 * t2;
    // Skew lines give two different closest points and fail the distance test.
    if (p1.DistanceTo(p2) > Tolerance || !WithinBounds(line1, t1) || !WithinBounds(line2, t2)) {
      return null;
    }
    return p1;
  }

  private static bool WithinBounds(Line line, double t) {
    // The check treats t as the distance from Origin along Direction, so a bound line accepts t
    // from 0 to its Length, plus the tolerance.
    return !line.IsBound || (t >= -Tolerance && t <= line.Length + Tolerance);
  }
}
