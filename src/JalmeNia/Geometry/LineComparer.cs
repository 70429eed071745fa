/*
 * Lets hash-based collections match Lines through LineUtils.AreLinesEqual, hashing each Line by
 * the joined text of its two endpoints.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace JalmeNia.Geometry;

/* Used in HashSet to identify unique Lines */
public class LineComparer : IEqualityComparer<Line> {
  public bool Equals(Line x, Line y) {
    return LineUtils.AreLinesEqual(x, y);
  }

  public int GetHashCode(Line obj) {
    try {
      return (CurveUtils.GetEndPoint(obj, 0).ToString()! + CurveUtils.GetEndPoint(obj, 1).ToString()!).GetHashCode();
    } catch { /* Do nothing */ }
    // Reached only when reading or formatting an endpoint throws; the Line's own hash is used
    // instead.
    return obj.GetHashCode();
  }
}
