// Stand-in for RhinoCommon's Rhino.Geometry value types (points, vectors, transforms, planes, boxes, lines,
// arcs, spheres) and Rhino.Geometry.Intersect. Rhino itself can't be had here; only the members the plug-in calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public struct Point3d
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Point3d(Point3d point) : this(point.X, point.Y, point.Z) { }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public static Point3d Origin => new Point3d(0, 0, 0);
        public static Point3d Unset => new Point3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);
        public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y) && RhinoMath.IsValidDouble(Z);
        public static Point3d operator +(Point3d point, Vector3d vector) => new Point3d(point.X + vector.X, point.Y + vector.Y, point.Z + vector.Z);
        public static Point3d operator -(Point3d point, Vector3d vector) => new Point3d(point.X - vector.X, point.Y - vector.Y, point.Z - vector.Z);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public int CompareTo(Point3d other)
        {
            if (X != other.X) return X < other.X ? -1 : 1;
            if (Y != other.Y) return Y < other.Y ? -1 : 1;
            if (Z != other.Z) return Z < other.Z ? -1 : 1;
            return 0;
        }
        public static Point3d[] CullDuplicates(IEnumerable<Point3d> points, double tolerance)
        {
            var kept = new List<Point3d>();
            foreach (var p in points) if (!kept.Any(k => k.DistanceTo(p) <= tolerance)) kept.Add(p);
            return kept.ToArray();
        }
        public double DistanceTo(Point3d other) => (this - other).Length;
        public void Transform(Transform xform) { this = xform.Apply(this); }
        public override string ToString() => $"{X},{Y},{Z}";
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Vector3d(Point3d point) : this(point.X, point.Y, point.Z) { }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public static Vector3d operator *(Vector3d vector, double t) => new Vector3d(vector.X * t, vector.Y * t, vector.Z * t);
        public static Vector3d operator -(Vector3d vector) => vector * -1;
        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => a + -b;
        public static double operator *(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public static Vector3d CrossProduct(Vector3d a, Vector3d b) => new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        public bool Unitize()
        {
            double length = Length;
            if (length == 0) return false;
            this = this * (1 / length);
            return true;
        }
        public void Transform(Transform transformation) { this = transformation.Apply(this); }
    }

    /// <summary>An affine transform: a 3 x 3 matrix and a translation.</summary>
    public struct Transform
    {
        /// <summary>
        /// Only the 3 x 4 affine part is stored, while RhinoCommon's Transform is a full 4 x 4
        /// matrix whose bottom row allows projective transforms that this stub cannot represent.
        /// </summary>
        double m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23;

        internal Point3d Apply(Point3d p) => new Point3d(m00 * p.X + m01 * p.Y + m02 * p.Z + m03, m10 * p.X + m11 * p.Y + m12 * p.Z + m13, m20 * p.X + m21 * p.Y + m22 * p.Z + m23);
        internal Vector3d Apply(Vector3d v) => new Vector3d(m00 * v.X + m01 * v.Y + m02 * v.Z, m10 * v.X + m11 * v.Y + m12 * v.Z, m20 * v.X + m21 * v.Y + m22 * v.Z);

        public static Transform Translation(Vector3d motion) => Translation(motion.X, motion.Y, motion.Z);
        public static Transform Translation(double dx, double dy, double dz) => new Transform { m00 = 1, m11 = 1, m22 = 1, m03 = dx, m13 = dy, m23 = dz };

        /// <summary>Rotation by an angle about an axis through a centre (Rodrigues).</summary>
        public static Transform Rotation(double angleRadians, Vector3d rotationAxis, Point3d rotationCenter)
        {
            var a = rotationAxis;
            a.Unitize();
            double c = Math.Cos(angleRadians), s = Math.Sin(angleRadians), t = 1 - c;
            var r = new Transform
            {
                m00 = t * a.X * a.X + c, m01 = t * a.X * a.Y - s * a.Z, m02 = t * a.X * a.Z + s * a.Y,
                m10 = t * a.X * a.Y + s * a.Z, m11 = t * a.Y * a.Y + c, m12 = t * a.Y * a.Z - s * a.X,
                m20 = t * a.X * a.Z - s * a.Y, m21 = t * a.Y * a.Z + s * a.X, m22 = t * a.Z * a.Z + c,
            };
            var moved = r.Apply(rotationCenter);
            r.m03 = rotationCenter.X - moved.X; r.m13 = rotationCenter.Y - moved.Y; r.m23 = rotationCenter.Z - moved.Z;
            return r;
        }

        /// <summary>The rotation about the centre that takes one direction onto the other.</summary>
        public static Transform Rotation(Vector3d startDirection, Vector3d endDirection, Point3d rotationCenter)
        {
            startDirection.Unitize();
            endDirection.Unitize();
            var axis = Vector3d.CrossProduct(startDirection, endDirection);
            double angle = Math.Atan2(axis.Length, startDirection * endDirection);
            if (axis.Length < 1e-12)
            {
                axis = Vector3d.CrossProduct(startDirection, Math.Abs(startDirection.X) < 0.9 ? Vector3d.XAxis : Vector3d.YAxis);
            }
            return Rotation(angle, axis, rotationCenter);
        }
    }

    public struct Plane
    {
        Plane(Vector3d xAxis, Vector3d yAxis) { Origin = Point3d.Origin; XAxis = xAxis; YAxis = yAxis; }
        public Point3d Origin { get; }
        public Vector3d XAxis { get; }
        public Vector3d YAxis { get; }
        public Vector3d ZAxis => Vector3d.CrossProduct(XAxis, YAxis);
        public static Plane WorldXY => new Plane(Vector3d.XAxis, Vector3d.YAxis);
        public static Plane WorldYZ => new Plane(Vector3d.YAxis, Vector3d.ZAxis);
        public static Plane WorldZX => new Plane(Vector3d.ZAxis, Vector3d.XAxis);
        internal double DistanceTo(Point3d p) => (p - Origin) * ZAxis;
        internal double[] Coordinates(Point3d p) => new[] { (p - Origin) * XAxis, (p - Origin) * YAxis };
    }

    public struct BoundingBox
    {
        public BoundingBox(IEnumerable<Point3d> points)
        {
            var list = points.ToList();
            Min = new Point3d(list.Min(p => p.X), list.Min(p => p.Y), list.Min(p => p.Z));
            Max = new Point3d(list.Max(p => p.X), list.Max(p => p.Y), list.Max(p => p.Z));
        }
        public Point3d Min { get; }
        public Point3d Max { get; }
        public Point3d Center => new Point3d((Min.X + Max.X) / 2, (Min.Y + Max.Y) / 2, (Min.Z + Max.Z) / 2);
        public Vector3d Diagonal => Max - Min;
        public double Volume => Diagonal.X * Diagonal.Y * Diagonal.Z;
    }

    public struct Line
    {
        public Line(Point3d from, Point3d to) { From = from; To = to; }
        public Point3d From { get; }
        public Point3d To { get; }
        public Vector3d Direction => To - From;
        public double Length => Direction.Length;
        public Point3d PointAt(double t) => From + Direction * t;
        public Point3d PointAtLength(double distance) => PointAt(distance / Length);
        public NurbsCurve ToNurbsCurve() => new NurbsCurve(new[] { From, To });
    }

    /// <summary>The circular arc through three points.</summary>
    public struct Arc
    {
        readonly Point3d start, interior, end;
        public Arc(Point3d startPoint, Point3d pointOnInterior, Point3d endPoint) { start = startPoint; interior = pointOnInterior; end = endPoint; }
        public NurbsCurve ToNurbsCurve()
        {
            Vector3d a = start - end, b = interior - end, n = Vector3d.CrossProduct(a, b);
            var center = end + Vector3d.CrossProduct((b * (a * a)) - (a * (b * b)), n) * (1 / (2 * (n * n)));
            var u = start - center;
            double radius = u.Length;
            u.Unitize();
            n.Unitize();
            var v = Vector3d.CrossProduct(n, u);
            double Angle(Point3d p) { double angle = Math.Atan2((p - center) * v, (p - center) * u); return angle < 0 ? angle + 2 * Math.PI : angle; }
            double sweep = Angle(end);
            if (Angle(interior) > sweep) sweep -= 2 * Math.PI;
            // The arc is sampled at 33 evenly spaced angles over the sweep and those points go to
            // NurbsCurve, whereas RhinoCommon's Arc.ToNurbsCurve gives an exact rational
            // representation of the arc.
            return new NurbsCurve(Enumerable.Range(0, 33).Select(k => center + (u * Math.Cos(sweep * k / 32) + v * Math.Sin(sweep * k / 32)) * radius));
        }
    }

    public struct Sphere
    {
        public Sphere(Point3d center, double radius) { Center = center; Radius = radius; }
        public Point3d Center { get; }
        public double Radius { get; }
    }

    /// <summary>
    /// Empty in this stub, while RhinoCommon's ComponentIndex carries a component type and an
    /// index.
    /// </summary>
    public struct ComponentIndex { }

    public enum BlendType { Chamfer = 0, Fillet = 1 }
    public enum RailType { DistanceFromEdge = 0, RollingBall = 1 }
    public enum CurveKnotStyle { Uniform = 0 }
    public enum CurveOffsetCornerStyle { None = 0, Sharp = 1, Round = 2 }
    public enum PointContainment { Unset = 0, Inside = 1, Outside = 2, Coincident = 3 }
    public enum MeshType { Default = 0, Render = 1 }

    public class QuadRemeshParameters
    {
        public int TargetQuadCount { get; set; }
        public bool AdaptiveQuadCount { get; set; }
        public double AdaptiveSize { get; set; }
    }

    static class RhinoMath
    {
        public const double UnsetValue = -1.23432101234321e+308;
        public static bool IsValidDouble(double x) => x != UnsetValue && !double.IsNaN(x) && !double.IsInfinity(x);
    }
}

namespace Rhino.Geometry.Intersect
{
    public class IntersectionEvent
    {
        public Point3d PointA { get; internal set; }
        public double ParameterA { get; internal set; }
    }

    public class CurveIntersections : IEnumerable<IntersectionEvent>
    {
        internal readonly List<IntersectionEvent> Events = new List<IntersectionEvent>();
        public int Count => Events.Count;
        public IEnumerator<IntersectionEvent> GetEnumerator() => Events.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class Intersection
    {
        /// <summary>Each place where the curve crosses the plane; null when it doesn't.</summary>
        public static CurveIntersections CurvePlane(Curve curve, Plane plane, double tolerance)
        {
            var result = new CurveIntersections();
            // Crossings are sought only on the straight segments between consecutive entries of
            // the curve's Points, and the tolerance argument is never read; RhinoCommon intersects
            // the actual curve within that tolerance.
            var points = curve.Points;
            double length = 0;
            for (int i = 0; i + 1 < points.Count; i++)
            {
                double d0 = plane.DistanceTo(points[i]), d1 = plane.DistanceTo(points[i + 1]), segment = points[i].DistanceTo(points[i + 1]);
                if (d0 == 0 || d0 * d1 < 0)
                {
                    double f = d0 == 0 ? 0 : d0 / (d0 - d1);
                    // ParameterA here is the distance along those segments to the crossing, not
                    // the curve parameter RhinoCommon reports: a crossing halfway along a second
                    // segment of length 4, after a first of length 10, gives 12.
                    result.Events.Add(new IntersectionEvent { PointA = points[i] + (points[i + 1] - points[i]) * f, ParameterA = length + segment * f });
                }
                length += segment;
            }
            if (!curve.IsClosed && plane.DistanceTo(points[points.Count - 1]) == 0)
            {
                result.Events.Add(new IntersectionEvent { PointA = points[points.Count - 1], ParameterA = length });
            }
            return result.Count > 0 ? result : null;
        }
    }
}
