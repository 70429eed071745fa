// Stand-in for Autodesk Revit's API (RevitAPI.dll): geometry (XYZ, Line, Curve, Transform) with real vector math.
using System;
using System.Globalization;

namespace Autodesk.Revit.DB
{
    public partial class APIObject { }

    public partial class XYZ
    {
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static XYZ Zero => new XYZ(0, 0, 0);
        public static XYZ BasisX => new XYZ(1, 0, 0);
        public static XYZ BasisY => new XYZ(0, 1, 0);
        public static XYZ BasisZ => new XYZ(0, 0, 1);

        public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static XYZ operator -(XYZ a) => new XYZ(-a.X, -a.Y, -a.Z);
        public static XYZ operator *(XYZ a, double k) => new XYZ(a.X * k, a.Y * k, a.Z * k);
        public static XYZ operator /(XYZ a, double k) => new XYZ(a.X / k, a.Y / k, a.Z / k);

        public double GetLength() => Math.Sqrt(X * X + Y * Y + Z * Z);
        public double DotProduct(XYZ o) => X * o.X + Y * o.Y + Z * o.Z;
        public XYZ CrossProduct(XYZ o) => new XYZ(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);
        public double DistanceTo(XYZ o) => (this - o).GetLength();
        public bool IsZeroLength() => GetLength() < 1e-9;

        public XYZ Normalize()
        {
            double l = GetLength();
            return l < 1e-12 ? Zero : this / l;
        }

        /// <summary>Angle to <paramref name="o"/> in [0, π].</summary>
        public double AngleTo(XYZ o)
        {
            double l = GetLength() * o.GetLength();
            if (l < 1e-18) return 0;
            return Math.Acos(Math.Max(-1, Math.Min(1, DotProduct(o) / l)));
        }

        /// <summary>Counter-clockwise angle from this to <paramref name="right"/> about <paramref name="normal"/>, in [0, 2π).</summary>
        public double AngleOnPlaneTo(XYZ right, XYZ normal)
        {
            XYZ n = normal.Normalize();
            XYZ a = this - n * DotProduct(n), b = right - n * right.DotProduct(n);
            double ang = Math.Atan2(a.CrossProduct(b).DotProduct(n), a.DotProduct(b));
            if (ang < 0) ang += 2 * Math.PI;
            return ang >= 2 * Math.PI ? 0 : ang;
        }

        public bool IsAlmostEqualTo(XYZ o) => IsAlmostEqualTo(o, 1e-9);
        /// <summary>
        /// A null argument gives false in this stub, unlike Revit, which throws
        /// ArgumentNullException for a null argument.
        /// </summary>
        public bool IsAlmostEqualTo(XYZ o, double tolerance) => o != null && DistanceTo(o) <= tolerance;

        static string F(double v) => (Math.Round(v, 9) + 0.0).ToString("F9", CultureInfo.InvariantCulture);
        public override string ToString() => "(" + F(X) + ", " + F(Y) + ", " + F(Z) + ")";
    }

    public abstract partial class GeometryObject : APIObject { }

    public abstract partial class Curve : GeometryObject
    {
        public abstract bool IsBound { get; }
        public abstract double Length { get; }
        public abstract XYZ GetEndPoint(int index);
        public abstract Curve CreateTransformed(Transform t);
    }

    public partial class Line : Curve
    {
        XYZ p0, p1, origin, dir;
        bool bound;
        Line() { }

        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            // This stub rejects only endpoints closer than 1e-9 and throws
            // System.ArgumentException, unlike Revit, which throws ArgumentsInconsistentException
            // for any line shorter than the application's short-curve tolerance.
            if (endpoint1.DistanceTo(endpoint2) < 1e-9) throw new ArgumentException("Curve length is too small.");
            return new Line { p0 = endpoint1, p1 = endpoint2, origin = endpoint1, dir = (endpoint2 - endpoint1).Normalize(), bound = true };
        }

        public static Line CreateUnbound(XYZ origin, XYZ direction)
        {
            if (direction.IsZeroLength()) throw new ArgumentException("The direction is zero length.");
            return new Line { origin = origin, dir = direction.Normalize() };
        }

        public XYZ Origin => origin;
        public XYZ Direction => dir;
        public override bool IsBound => bound;
        public override double Length => bound ? p0.DistanceTo(p1) : double.PositiveInfinity;

        public override XYZ GetEndPoint(int index)
        {
            if (!bound) throw new InvalidOperationException("The curve is unbound.");
            if (index != 0 && index != 1) throw new ArgumentOutOfRangeException(nameof(index));
            return index == 0 ? p0 : p1;
        }

        public override Curve CreateTransformed(Transform t) =>
            bound ? CreateBound(t.OfPoint(p0), t.OfPoint(p1)) : CreateUnbound(t.OfPoint(origin), t.OfVector(dir));
    }

    public partial class Transform : APIObject
    {
        Transform() { }

        public XYZ Origin { get; set; } = XYZ.Zero;
        public XYZ BasisX { get; set; } = XYZ.BasisX;
        public XYZ BasisY { get; set; } = XYZ.BasisY;
        public XYZ BasisZ { get; set; } = XYZ.BasisZ;

        public static Transform CreateTranslation(XYZ v) => new Transform { Origin = v };

        public static Transform CreateRotationAtPoint(XYZ axis, double angle, XYZ point)
        {
            XYZ k = axis.Normalize();
            XYZ Rot(XYZ v) => v * Math.Cos(angle) + k.CrossProduct(v) * Math.Sin(angle) + k * (k.DotProduct(v) * (1 - Math.Cos(angle)));
            var t = new Transform { BasisX = Rot(XYZ.BasisX), BasisY = Rot(XYZ.BasisY), BasisZ = Rot(XYZ.BasisZ) };
            t.Origin = point - t.OfVector(point);
            return t;
        }

        public XYZ OfVector(XYZ v) => BasisX * v.X + BasisY * v.Y + BasisZ * v.Z;
        public XYZ OfPoint(XYZ p) => Origin + OfVector(p);

        /// <summary>A frame whose BasisZ is <paramref name="z"/> (BasisX/BasisY perpendicular to it).</summary>
        internal static Transform FromZ(XYZ origin, XYZ z)
        {
            z = z.Normalize();
            XYZ x = (Math.Abs(z.Z) > 0.9 ? XYZ.BasisY : XYZ.BasisZ).CrossProduct(z).Normalize();
            return new Transform { Origin = origin, BasisX = x, BasisY = z.CrossProduct(x), BasisZ = z };
        }
    }
}
