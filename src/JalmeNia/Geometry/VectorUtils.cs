using System;
using Autodesk.Revit.DB;

namespace JalmeNia.Geometry;

public static class VectorUtils {
  /* Directions closer than this (radians) count as the same */
  private const double AngleTolerance = 0.001;

  public static XYZ GetVector(XYZ from, XYZ to) {
    return to - from;
  }

  /* True for parallel and for opposite directions */
  public static bool IsCollinearVectors(XYZ vector1, XYZ vector2) {
    double angle = vector1.AngleTo(vector2);
    return angle < AngleTolerance || Math.PI - angle < AngleTolerance;
  }

  public static bool IsVertical(this XYZ vector) {
    return IsCollinearVectors(vector, XYZ.BasisZ);
  }

  /* Hand x facing: the third axis ("up") of the family instance's orientation */
  public static XYZ GetFamilyInstanceCrossProduct(FamilyInstance familyInstance) {
    return familyInstance.HandOrientation.CrossProduct(familyInstance.FacingOrientation);
  }

  public static bool XYZAlmostEqual(XYZ point1, XYZ point2, double tolerance) {
    return point1.DistanceTo(point2) <= tolerance;
  }
}
