// Stand-in for RhinoCommon's curves (Rhino.Geometry.Curve, NurbsCurve, Polyline and Rhino.Collections lists).
// Rhino's NURBS kernel can't be had here: a curve is a dense polyline, parameterised by its arc length.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;

namespace Rhino.Runtime
{
    public abstract class CommonObject
    {
        public virtual bool IsValid => true;
    }
}

namespace Rhino.Geometry
{
    public abstract class GeometryBase : Rhino.Runtime.CommonObject
    {
        internal abstract ObjectType ObjectType { get; }
        public abstract BoundingBox GetBoundingBox(bool accurate);
        public abstract bool Transform(Transform xform);
        public abstract GeometryBase Duplicate();
        public bool Translate(Vector3d translationVector) => Transform(Rhino.Geometry.Transform.Translation(translationVector));
        public bool Rotate(double angleRadians, Vector3d rotationAxis, Point3d rotationCenter) => Transform(Rhino.Geometry.Transform.Rotation(angleRadians, rotationAxis, rotationCenter));
    }

    public class Curve : GeometryBase
    {
        internal List<Point3d> Points = new List<Point3d>();

        internal Curve(IEnumerable<Point3d> points)
        {
            foreach (var p in points)
            {
                if (Points.Count == 0 || Points[Points.Count - 1].DistanceTo(p) > 1e-9) Points.Add(p);
            }
        }

        internal override ObjectType ObjectType => ObjectType.Curve;
        public override bool IsValid => Points.Count > 1;
        public bool IsClosed => Points.Count > 3 && Points[0].DistanceTo(Points[Points.Count - 1]) < 1e-6;
        public Point3d PointAtStart => Points[0];
        internal Point3d PointAtEnd => Points[Points.Count - 1];

        internal double[] Lengths()
        {
            var lengths = new double[Points.Count];
            for (int i = 1; i < Points.Count; i++) lengths[i] = lengths[i - 1] + Points[i - 1].DistanceTo(Points[i]);
            return lengths;
        }

        static int Segment(double[] lengths, double t)
        {
            int i = Array.BinarySearch(lengths, t);
            if (i < 0) i = ~i - 1;
            return Math.Max(0, Math.Min(lengths.Length - 2, i));
        }

        public double GetLength() => Lengths()[Points.Count - 1];

        /// <summary>
        /// The parameter here is arc length from the start, so t runs from 0 to GetLength(). In
        /// RhinoCommon, PointAt takes a parameter in the curve's Domain, which in general is not
        /// arc length.
        /// </summary>
        public Point3d PointAt(double t)
        {
            var lengths = Lengths();
            int i = Segment(lengths, t);
            double segment = lengths[i + 1] - lengths[i];
            double f = segment > 0 ? Math.Max(0, Math.Min(1, (t - lengths[i]) / segment)) : 0;
            return Points[i] + (Points[i + 1] - Points[i]) * f;
        }

        public Point3d PointAtLength(double length) => PointAt(length);
        public Point3d PointAtNormalizedLength(double length) => PointAt(length * GetLength());

        public bool ClosestPoint(Point3d testPoint, out double t)
        {
            var lengths = Lengths();
            double best = double.MaxValue;
            t = 0;
            for (int i = 0; i + 1 < Points.Count; i++)
            {
                var d = Points[i + 1] - Points[i];
                double f = d * d > 0 ? Math.Max(0, Math.Min(1, ((testPoint - Points[i]) * d) / (d * d))) : 0;
                double distance = (Points[i] + d * f).DistanceTo(testPoint);
                if (distance < best)
                {
                    best = distance;
                    t = lengths[i] + (lengths[i + 1] - lengths[i]) * f;
                }
            }
            return Points.Count > 1;
        }

        /// <summary>Points at equal lengths: segmentCount on a closed curve, segmentCount + 1 on an open one.</summary>
        public double[] DivideByCount(int segmentCount, bool includeEnds, out Point3d[] points)
        {
            double length = GetLength();
            bool closed = IsClosed;
            var ts = Enumerable.Range(0, segmentCount + 1)
                .Where(k => closed ? k < segmentCount : includeEnds || (k > 0 && k < segmentCount))
                .Select(k => length * k / segmentCount).ToArray();
            points = ts.Select(PointAt).ToArray();
            return ts;
        }

        public bool Reverse()
        {
            Points.Reverse();
            return true;
        }

        public bool ChangeClosedCurveSeam(double t)
        {
            if (!IsClosed) return false;
            int i = Segment(Lengths(), t);
            var seam = PointAt(t);
            var points = new List<Point3d> { seam };
            points.AddRange(Points.Skip(i + 1));
            points.AddRange(Points.Skip(1).Take(i));
            points.Add(seam);
            Points = new Curve(points).Points;
            return true;
        }

        /// <summary>A closed curve's direction is its area vector, an open one's runs from start to end.</summary>
        internal Vector3d Direction()
        {
            if (!IsClosed) return PointAtEnd - PointAtStart;
            var sum = new Vector3d();
            for (int i = 1; i + 1 < Points.Count; i++) sum = sum + Vector3d.CrossProduct(Points[i] - Points[0], Points[i + 1] - Points[0]);
            return sum;
        }

        public static bool DoDirectionsMatch(Curve curveA, Curve curveB) => curveA.Direction() * curveB.Direction() > 0;

        /// <summary>
        /// This stub ignores degree and preserveTangents. The result is a polyline through points
        /// spaced evenly by length, with the first point repeated at the end when the curve is
        /// closed. RhinoCommon instead fits a NURBS curve of the given degree.
        /// </summary>
        public NurbsCurve Rebuild(int pointCount, int degree, bool preserveTangents)
        {
            bool closed = IsClosed;
            DivideByCount(closed ? pointCount : pointCount - 1, true, out Point3d[] points);
            var list = points.ToList();
            if (closed) list.Add(list[0]);
            return new NurbsCurve(list);
        }

        public Curve DuplicateCurve() => new NurbsCurve(Points);
        public NurbsCurve ToNurbsCurve() => new NurbsCurve(Points);
        public override GeometryBase Duplicate() => DuplicateCurve();
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Points);

        public override bool Transform(Transform xform)
        {
            Points = Points.Select(xform.Apply).ToList();
            return true;
        }

        internal Curve Trim(double t0, double t1)
        {
            var lengths = Lengths();
            var points = new List<Point3d> { PointAt(t0) };
            points.AddRange(Points.Where((p, i) => lengths[i] > t0 && lengths[i] < t1));
            points.Add(PointAt(t1));
            return new NurbsCurve(points);
        }

        /// <summary>Each vertex moved sideways in the plane by the distance; the sign picks the side.</summary>
        public Curve[] Offset(Plane plane, double distance, double tolerance, CurveOffsetCornerStyle cornerStyle)
        {
            var normal = plane.ZAxis;
            int n = Points.Count;
            bool closed = IsClosed;
            var result = new List<Point3d>();
            for (int i = 0; i < n; i++)
            {
                var previous = i > 0 ? Points[i - 1] : closed ? Points[n - 2] : Points[i];
                var next = i < n - 1 ? Points[i + 1] : closed ? Points[1] : Points[i];
                var side = Vector3d.CrossProduct(next - previous, normal);
                side.Unitize();
                result.Add(Points[i] + side * distance);
            }
            return new Curve[] { new NurbsCurve(RemoveLoops(result, plane, closed)) };
        }

        /// <summary>Cuts the loops that an offset makes where it crosses itself, as seen in the plane.</summary>
        static List<Point3d> RemoveLoops(List<Point3d> points, Plane plane, bool closed)
        {
            for (int i = 0; i + 1 < points.Count; i++)
            {
                var p = points.Select(plane.Coordinates).ToList();
                for (int j = points.Count - 2; j > i + 1; j--)
                {
                    if (closed && i == 0 && j == points.Count - 2) continue;
                    double[] r = { p[i + 1][0] - p[i][0], p[i + 1][1] - p[i][1] }, s = { p[j + 1][0] - p[j][0], p[j + 1][1] - p[j][1] }, q = { p[j][0] - p[i][0], p[j][1] - p[i][1] };
                    double denominator = r[0] * s[1] - r[1] * s[0];
                    if (Math.Abs(denominator) < 1e-12) continue;
                    double t = (q[0] * s[1] - q[1] * s[0]) / denominator, u = (q[0] * r[1] - q[1] * r[0]) / denominator;
                    if (t < 0 || t > 1 || u < 0 || u > 1) continue;
                    var crossing = new[] { points[i] + (points[i + 1] - points[i]) * t };
                    bool inner = !closed || 2 * (j - i) < points.Count;
                    points = inner ? points.Take(i + 1).Concat(crossing).Concat(points.Skip(j + 1)).ToList() : crossing.Concat(points.Skip(i + 1).Take(j - i)).Concat(crossing).ToList();
                    if (!inner) i = -1;
                    break;
                }
            }
            return points;
        }

        public PointContainment Contains(Point3d testPoint, Plane plane, double tolerance)
        {
            ClosestPoint(testPoint, out double t);
            if (PointAt(t).DistanceTo(testPoint) <= tolerance) return PointContainment.Coincident;
            var p = plane.Coordinates(testPoint);
            bool inside = false;
            for (int i = 0; i + 1 < Points.Count; i++)
            {
                double[] a = plane.Coordinates(Points[i]), b = plane.Coordinates(Points[i + 1]);
                if ((a[1] > p[1]) != (b[1] > p[1]) && p[0] < a[0] + (p[1] - a[1]) * (b[0] - a[0]) / (b[1] - a[1])) inside = !inside;
            }
            return inside ? PointContainment.Inside : PointContainment.Outside;
        }

        public static Curve CreateInterpolatedCurve(IEnumerable<Point3d> points, int degree)
        {
            var p = points.ToList();
            return CreateInterpolatedCurve(p, degree, CurveKnotStyle.Uniform, p[1] - p[0], p[p.Count - 1] - p[p.Count - 2]);
        }

        /// <summary>A smooth (cubic Hermite) curve through every point, with the given end tangents.</summary>
        public static Curve CreateInterpolatedCurve(IEnumerable<Point3d> points, int degree, CurveKnotStyle knots, Vector3d startTangent, Vector3d endTangent)
        {
            var p = points.ToList();
            var result = new List<Point3d> { p[0] };
            for (int i = 0; i + 1 < p.Count; i++)
            {
                double chord = p[i].DistanceTo(p[i + 1]);
                var t0 = i == 0 ? Scaled(startTangent, chord) : (p[i + 1] - p[i - 1]) * 0.5;
                var t1 = i + 2 == p.Count ? Scaled(endTangent, chord) : (p[i + 2] - p[i]) * 0.5;
                for (int k = 1; k <= 32; k++)
                {
                    double s = k / 32.0, s2 = s * s, s3 = s2 * s;
                    result.Add(p[i] + (p[i + 1] - p[i]) * (3 * s2 - 2 * s3) + t0 * (s3 - 2 * s2 + s) + t1 * (s3 - s2));
                }
            }
            return new NurbsCurve(result);
        }

        static Vector3d Scaled(Vector3d v, double length)
        {
            v.Unitize();
            return v * length;
        }

        /// <summary>Trims both curves back from their corner near the picked points and joins them by a smooth arc of about the radius.</summary>
        public static Curve[] CreateFilletCurves(Curve curve0, Point3d point0, Curve curve1, Point3d point1, double radius, bool join, bool trim, bool arcExtension, double tolerance, double angleTolerance)
        {
            // The corner: the closest pair of vertices, the pair nearer the picked points where several touch.
            int i0 = 0, i1 = 0;
            double best = double.MaxValue;
            for (int a = 0; a < curve0.Points.Count; a++)
            {
                for (int b = 0; b < curve1.Points.Count; b++)
                {
                    double distance = curve0.Points[a].DistanceTo(curve1.Points[b]) + 1e-6 * (curve0.Points[a].DistanceTo(point0) + curve1.Points[b].DistanceTo(point1));
                    if (distance < best) { best = distance; i0 = a; i1 = b; }
                }
            }
            double c0 = curve0.Lengths()[i0], c1 = curve1.Lengths()[i1];
            curve0.ClosestPoint(point0, out double p0);
            curve1.ClosestPoint(point1, out double p1);
            int s0 = p0 >= c0 ? 1 : -1, s1 = p1 >= c1 ? 1 : -1;
            Vector3d d0 = curve0.PointAt(c0 + s0 * radius) - curve0.PointAt(c0), d1 = curve1.PointAt(c1 + s1 * radius) - curve1.PointAt(c1);
            d0.Unitize();
            d1.Unitize();
            double trimLength = radius / Math.Tan(Math.Acos(Math.Max(-1, Math.Min(1, d0 * d1))) / 2);
            double t0 = c0 + s0 * trimLength, t1 = c1 + s1 * trimLength;
            Point3d start = curve0.PointAt(t0), end = curve1.PointAt(t1);
            var arc = CreateInterpolatedCurve(new[] { start, end }, 3, CurveKnotStyle.Uniform, curve0.PointAt(t0 - s0 * 0.1) - start, curve1.PointAt(t1 + s1 * 0.1) - end);

            var part0 = s0 > 0 ? curve0.Trim(t0, curve0.GetLength()) : curve0.Trim(0, t0);
            var part1 = s1 > 0 ? curve1.Trim(t1, curve1.GetLength()) : curve1.Trim(0, t1);
            if (s0 > 0) part0.Reverse();
            if (s1 < 0) part1.Reverse();
            if (!join) return new Curve[] { part0, arc, part1 };

            var joined = part0.Points.Concat(arc.Points).Concat(part1.Points).ToList();
            if (joined[0].DistanceTo(joined[joined.Count - 1]) <= tolerance) joined[joined.Count - 1] = joined[0];
            return new Curve[] { new NurbsCurve(joined) };
        }

        /// <summary>
        /// Only the chain's free end grows here, and a piece is reversed when its end touches that
        /// end. A piece that meets only the chain's start stays apart, whereas RhinoCommon's
        /// JoinCurves joins pieces at either end of a chain.
        /// </summary>
        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves, double joinTolerance)
        {
            var pool = inputCurves.Select(c => c.Points.ToList()).ToList();
            var result = new List<Curve>();
            while (pool.Count > 0)
            {
                var chain = pool[0];
                pool.RemoveAt(0);
                for (bool grown = true; grown;)
                {
                    grown = false;
                    foreach (var piece in pool)
                    {
                        if (chain[chain.Count - 1].DistanceTo(piece[piece.Count - 1]) <= joinTolerance) piece.Reverse();
                        if (chain[chain.Count - 1].DistanceTo(piece[0]) <= joinTolerance)
                        {
                            chain.AddRange(piece.Skip(1));
                            pool.Remove(piece);
                            grown = true;
                            break;
                        }
                    }
                }
                result.Add(new NurbsCurve(chain));
            }
            return result.ToArray();
        }

        /// <summary>Each vertex moved along the direction line, both ways, to its nearest hit on the mesh; the hits joined in order.</summary>
        public static Curve[] ProjectToMesh(Curve curve, Mesh mesh, Vector3d direction, double tolerance)
        {
            var runs = new List<List<Point3d>>();
            List<Point3d> run = null;
            foreach (var p in curve.Points)
            {
                var hit = mesh.LineHit(p, direction);
                if (hit == null) { run = null; continue; }
                if (run == null) runs.Add(run = new List<Point3d>());
                run.Add(hit.Value);
            }
            if (curve.IsClosed && runs.Count > 1 && mesh.LineHit(curve.PointAtStart, direction) != null)
            {
                runs[runs.Count - 1].AddRange(runs[0]);
                runs.RemoveAt(0);
            }
            return runs.Where(r => r.Count > 1).Select(r => (Curve)new NurbsCurve(r)).ToArray();
        }

        public static Curve[] ProjectToBrep(Curve curve, Brep brep, Vector3d direction, double tolerance) => ProjectToMesh(curve, brep.Mesh, direction, tolerance);
    }

    public class NurbsCurve : Curve
    {
        internal NurbsCurve(IEnumerable<Point3d> points) : base(points) { }
        /// <summary>
        /// This stub returns a plain copy, where RhinoCommon rebuilds the curve as a SubD-friendly
        /// cubic NURBS curve.
        /// </summary>
        public static NurbsCurve CreateSubDFriendly(Curve curve) => curve.ToNurbsCurve();
    }

    public class Polyline : Rhino.Collections.Point3dList
    {
        public Polyline() { }
        public Polyline(IEnumerable<Point3d> collection) { Items.AddRange(collection); }
        public double Length => Enumerable.Range(1, Math.Max(0, Count - 1)).Sum(i => Items[i - 1].DistanceTo(Items[i]));

        /// <summary>The mean of the segments' midpoints, weighted by their lengths.</summary>
        public Point3d CenterPoint()
        {
            var sum = new Vector3d();
            for (int i = 1; i < Count; i++) sum = sum + (new Vector3d(Items[i - 1]) + new Vector3d(Items[i])) * (0.5 * Items[i - 1].DistanceTo(Items[i]));
            return Point3d.Origin + sum * (1 / Length);
        }

        public NurbsCurve ToNurbsCurve() => new NurbsCurve(Items);
    }
}

namespace Rhino.Collections
{
    using Rhino.Geometry;

    public class RhinoList<T> : IEnumerable<T>
    {
        internal readonly List<T> Items = new List<T>();
        public int Count => Items.Count;
        public T this[int index] => Items[index];
        public T First => Items[0];
        public void Add(T item) => Items.Add(item);
        public void Reverse() => Items.Reverse();
        public IEnumerator<T> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Point3dList : RhinoList<Point3d>
    {
        public BoundingBox BoundingBox => new BoundingBox(Items);
        public int ClosestIndex(Point3d testPoint) => Items.IndexOf(Items.OrderBy(p => p.DistanceTo(testPoint)).First());
    }
}
