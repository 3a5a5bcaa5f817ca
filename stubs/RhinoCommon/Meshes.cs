// Stand-in for RhinoCommon's Mesh (with Rhino.Geometry.Collections lists), SubD and Brep.
// Rhino's SubD and Brep kernels can't be had here: a SubD and a Brep each hold a mesh (their control net).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    /// <summary>
    /// Mesh keeps its vertices and its four-index faces in plain lists, and it supplies the
    /// geometry that the other classes reuse: triangle splitting, closest point, line hits,
    /// boundary loops, lofting and offsets. SubD and Brep each wrap a Mesh and pass most calls to
    /// it, so their edges, closest points, offsets, joins and splits all come from mesh operations.
    /// Normals are computed from the current faces, and only when asked for.
    /// </summary>
    public class Mesh : GeometryBase
    {
        public Mesh()
        {
            Vertices = new MeshVertexList();
            Faces = new MeshFaceList();
            FaceNormals = new MeshFaceNormalList(this);
            Normals = new MeshVertexNormalList(this);
        }

        public MeshVertexList Vertices { get; }
        public MeshFaceList Faces { get; }
        public MeshFaceNormalList FaceNormals { get; }
        public MeshVertexNormalList Normals { get; }
        internal override ObjectType ObjectType => ObjectType.Mesh;
        public override bool IsValid => Faces.Count > 0 && Faces.Items.All(f => f.All(i => i >= 0 && i < Vertices.Count));
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Vertices.Items);

        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < Vertices.Count; i++) Vertices.Items[i] = xform.Apply(Vertices.Items[i]);
            return true;
        }

        public override GeometryBase Duplicate()
        {
            var copy = new Mesh();
            copy.Append(this);
            return copy;
        }

        public void Append(Mesh other)
        {
            int offset = Vertices.Count;
            Vertices.Items.AddRange(other.Vertices.Items);
            Faces.Items.AddRange(other.Faces.Items.Select(f => f.Select(i => i + offset).ToArray()));
        }

        public void Append(IEnumerable<Mesh> meshes)
        {
            foreach (var mesh in meshes) Append(mesh);
        }

        internal IEnumerable<Point3d[]> Triangles()
        {
            var v = Vertices.Items;
            foreach (var f in Faces.Items)
            {
                yield return new[] { v[f[0]], v[f[1]], v[f[2]] };
                if (f[2] != f[3]) yield return new[] { v[f[0]], v[f[2]], v[f[3]] };
            }
        }

        internal Vector3d FaceNormal(int[] f)
        {
            var v = Vertices.Items;
            var normal = Vector3d.CrossProduct(v[f[2]] - v[f[0]], v[f[3]] - v[f[1]]);
            normal.Unitize();
            return normal;
        }

        public Point3d ClosestPoint(Point3d testPoint) => ClosestPoint(testPoint, out _);

        internal Point3d ClosestPoint(Point3d testPoint, out Vector3d normal)
        {
            var best = Point3d.Unset;
            normal = new Vector3d();
            foreach (var t in Triangles())
            {
                var p = ClosestOnTriangle(testPoint, t[0], t[1], t[2]);
                if (p.IsValid && (!best.IsValid || p.DistanceTo(testPoint) < best.DistanceTo(testPoint)))
                {
                    best = p;
                    normal = Vector3d.CrossProduct(t[1] - t[0], t[2] - t[0]);
                    normal.Unitize();
                }
            }
            return best;
        }

        static Point3d ClosestOnTriangle(Point3d p, Point3d a, Point3d b, Point3d c)
        {
            Vector3d ab = b - a, ac = c - a, ap = p - a, bp = p - b, cp = p - c;
            double d1 = ab * ap, d2 = ac * ap, d3 = ab * bp, d4 = ac * bp, d5 = ab * cp, d6 = ac * cp;
            if (d1 <= 0 && d2 <= 0) return a;
            if (d3 >= 0 && d4 <= d3) return b;
            if (d6 >= 0 && d5 <= d6) return c;
            double vc = d1 * d4 - d3 * d2, vb = d5 * d2 - d1 * d6, va = d3 * d6 - d5 * d4;
            if (vc <= 0 && d1 >= 0 && d3 <= 0) return a + ab * (d1 / (d1 - d3));
            if (vb <= 0 && d2 >= 0 && d6 <= 0) return a + ac * (d2 / (d2 - d6));
            if (va <= 0 && d4 - d3 >= 0 && d5 - d6 >= 0) return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
            double denominator = 1 / (va + vb + vc);
            return a + ab * (vb * denominator) + ac * (vc * denominator);
        }

        /// <summary>The hit nearest to the origin of the line through it along the direction, either way.</summary>
        internal Point3d? LineHit(Point3d origin, Vector3d direction)
        {
            Point3d? best = null;
            double bestT = double.MaxValue;
            foreach (var t in Triangles())
            {
                Vector3d e1 = t[1] - t[0], e2 = t[2] - t[0], h = Vector3d.CrossProduct(direction, e2), s = origin - t[0];
                double det = e1 * h;
                if (Math.Abs(det) < 1e-12) continue;
                double u = (s * h) / det;
                if (u < -1e-9 || u > 1 + 1e-9) continue;
                var q = Vector3d.CrossProduct(s, e1);
                double v = (direction * q) / det, along = (e2 * q) / det;
                if (v < -1e-9 || u + v > 1 + 1e-9 || Math.Abs(along) >= bestT) continue;
                bestT = Math.Abs(along);
                best = origin + direction * along;
            }
            return best;
        }

        public bool Compact()
        {
            var used = Faces.Items.SelectMany(f => f).Distinct().OrderBy(i => i).ToList();
            var map = new Dictionary<int, int>();
            for (int i = 0; i < used.Count; i++) map[used[i]] = i;
            var vertices = used.Select(i => Vertices.Items[i]).ToList();
            Vertices.Items.Clear();
            Vertices.Items.AddRange(vertices);
            for (int i = 0; i < Faces.Count; i++) Faces.Items[i] = Faces.Items[i].Select(v => map[v]).ToArray();
            return true;
        }

        /// <summary>The mesh's boundary loops, coincident vertices counted as one, each closed with its first point repeated.</summary>
        public Polyline[] GetNakedEdges()
        {
            var v = Vertices.Items;
            var canonical = new int[v.Count];
            var seen = new Dictionary<Tuple<long, long, long>, int>();
            for (int i = 0; i < v.Count; i++)
            {
                var key = Tuple.Create((long)Math.Round(v[i].X * 1e6), (long)Math.Round(v[i].Y * 1e6), (long)Math.Round(v[i].Z * 1e6));
                if (!seen.TryGetValue(key, out int c)) seen[key] = c = i;
                canonical[i] = c;
            }
            var uses = new Dictionary<Tuple<int, int>, int>();
            var directed = new List<Tuple<int, int>>();
            foreach (var f in Faces.Items)
            {
                int corners = f[2] == f[3] ? 3 : 4;
                for (int k = 0; k < corners; k++)
                {
                    int a = canonical[f[k]], b = canonical[f[(k + 1) % corners]];
                    if (a == b) continue;
                    var key = Tuple.Create(Math.Min(a, b), Math.Max(a, b));
                    uses[key] = uses.TryGetValue(key, out int n) ? n + 1 : 1;
                    directed.Add(Tuple.Create(a, b));
                }
            }
            var next = new Dictionary<int, int>();
            foreach (var e in directed.Where(e => uses[Tuple.Create(Math.Min(e.Item1, e.Item2), Math.Max(e.Item1, e.Item2))] == 1)) next[e.Item1] = e.Item2;
            var loops = new List<Polyline>();
            while (next.Count > 0)
            {
                int start = next.Keys.Min(), current = start;
                var loop = new Polyline();
                do
                {
                    loop.Add(v[current]);
                    int following = next[current];
                    next.Remove(current);
                    current = following;
                } while (current != start && next.ContainsKey(current));
                loop.Add(v[current]);
                loops.Add(loop);
            }
            return loops.ToArray();
        }

        /// <summary>The mesh moved by the distance along the direction.</summary>
        public Mesh Offset(double distance, bool solidify, Vector3d direction)
        {
            // The solidify argument is ignored here, while in RhinoCommon true joins the offset to
            // the original as a solid.
            direction.Unitize();
            var moved = (Mesh)Duplicate();
            moved.Transform(Rhino.Geometry.Transform.Translation(direction * distance));
            return moved;
        }

        internal Mesh OffsetAlongNormals(double distance)
        {
            var moved = (Mesh)Duplicate();
            moved.Normals.ComputeNormals();
            for (int i = 0; i < Vertices.Count; i++) moved.Vertices.Items[i] = moved.Vertices.Items[i] + moved.Normals.Items[i] * distance;
            return moved;
        }

        /// <summary>A plain remesh: a compacted copy of the same faces.</summary>
        public Mesh QuadRemesh(QuadRemeshParameters parameters)
        {
            // The parameters are ignored and no new quads are built, unlike RhinoCommon.
            var remeshed = (Mesh)Duplicate();
            remeshed.Compact();
            return remeshed;
        }

        /// <summary>A latitude-longitude sphere: xCount points around, zCount bands from pole to pole.</summary>
        public static Mesh CreateFromSphere(Sphere sphere, int xCount, int zCount)
        {
            var mesh = new Mesh();
            var c = sphere.Center;
            double r = sphere.Radius;
            mesh.Vertices.Add(c + new Vector3d(0, 0, -r));
            for (int j = 1; j < zCount; j++)
            {
                double phi = Math.PI * j / zCount - Math.PI / 2;
                for (int i = 0; i < xCount; i++)
                {
                    double theta = 2 * Math.PI * i / xCount;
                    mesh.Vertices.Add(c + new Vector3d(Math.Cos(phi) * Math.Cos(theta), Math.Cos(phi) * Math.Sin(theta), Math.Sin(phi)) * r);
                }
            }
            int north = mesh.Vertices.Add(c + new Vector3d(0, 0, r));
            int V(int ring, int i) => 1 + ring * xCount + (i % xCount);
            for (int i = 0; i < xCount; i++)
            {
                mesh.Faces.AddFace(0, V(0, i + 1), V(0, i));
                for (int ring = 0; ring + 2 < zCount; ring++) mesh.Faces.AddFace(V(ring, i), V(ring, i + 1), V(ring + 1, i + 1), V(ring + 1, i));
                mesh.Faces.AddFace(north, V(zCount - 2, i), V(zCount - 2, i + 1));
            }
            return mesh;
        }

        public static Mesh CreateFromSubDControlNet(SubD subd) => (Mesh)subd.Mesh.Duplicate();

        /// <summary>Quad strips between each pair of consecutive curves, each divided into the same number of points.</summary>
        internal static Mesh Loft(IEnumerable<Curve> curves)
        {
            var mesh = new Mesh();
            const int count = 100;
            var rows = curves.Select(c =>
            {
                c.DivideByCount(count - 1, true, out Point3d[] points);
                return c.IsClosed ? points.Concat(new[] { points[0] }).ToArray() : points;
            }).ToList();
            foreach (var row in rows) mesh.Vertices.AddVertices(row);
            int width = rows.Count > 0 ? rows.Min(r => r.Length) : 0, offset = 0;
            for (int r = 0; r + 1 < rows.Count; r++)
            {
                int nextOffset = offset + rows[r].Length;
                for (int i = 0; i + 1 < width; i++) mesh.Faces.AddFace(offset + i, offset + i + 1, nextOffset + i + 1, nextOffset + i);
                offset = nextOffset;
            }
            return mesh;
        }
    }

    public class SubD : GeometryBase
    {
        internal Mesh Mesh = new Mesh();
        public SubD() { }
        internal override ObjectType ObjectType => ObjectType.SubD;
        public override bool IsValid => Mesh.IsValid;
        public override BoundingBox GetBoundingBox(bool accurate) => Mesh.GetBoundingBox(accurate);
        public override bool Transform(Transform xform) => Mesh.Transform(xform);
        public override GeometryBase Duplicate() => new SubD { Mesh = (Mesh)Mesh.Duplicate() };

        public static SubD CreateFromMesh(Mesh mesh) => mesh == null ? null : new SubD { Mesh = (Mesh)mesh.Duplicate() };
        /// <summary>
        /// The closed, addCorners, addCreases and divisions arguments are ignored, and each curve
        /// gives 100 points; RhinoCommon honours them.
        /// </summary>
        public static SubD CreateFromLoft(IEnumerable<NurbsCurve> curves, bool closed, bool addCorners, bool addCreases, int divisions) => new SubD { Mesh = Mesh.Loft(curves) };
        /// <summary>
        /// The shapes are ignored and the two rails are lofted instead of the shapes being swept
        /// along them.
        /// </summary>
        public static SubD CreateFromSweep(NurbsCurve rail1, NurbsCurve rail2, IEnumerable<NurbsCurve> shapes, bool closed, bool addCorners) => new SubD { Mesh = Mesh.Loft(new[] { rail1, rail2 }) };
        /// <summary>
        /// Every filter flag is ignored and only boundary loops come back, one curve per loop,
        /// where RhinoCommon returns the individual edges chosen by the flags.
        /// </summary>
        public Curve[] DuplicateEdgeCurves(bool boundaryOnly, bool interiorOnly, bool smoothOnly, bool sharpOnly, bool creaseOnly, bool clampEnds) => Mesh.GetNakedEdges().Select(pl => (Curve)pl.ToNurbsCurve()).ToArray();
        public SubD Offset(double distance, bool solidify) => new SubD { Mesh = Mesh.OffsetAlongNormals(distance) };
        public Brep ToBrep() => new Brep((Mesh)Mesh.Duplicate());

        public static SubD[] JoinSubDs(IEnumerable<SubD> subdsToJoin, double tolerance, bool joinedEdgesAreCreases)
        {
            // The tolerance is not checked and all inputs go into one SubD, while RhinoCommon
            // returns pieces that don't touch as separate results.
            var joined = new SubD();
            foreach (var subd in subdsToJoin.Where(s => s != null)) joined.Mesh.Append(subd.Mesh);
            return new[] { joined };
        }
    }

    public class Brep : GeometryBase
    {
        internal Mesh Mesh;
        internal Brep(Mesh mesh) { Mesh = mesh; }
        internal override ObjectType ObjectType => ObjectType.Brep;
        public override bool IsValid => Mesh.IsValid;
        public override BoundingBox GetBoundingBox(bool accurate) => Mesh.GetBoundingBox(accurate);
        public override bool Transform(Transform xform) => Mesh.Transform(xform);
        public override GeometryBase Duplicate() => new Brep((Mesh)Mesh.Duplicate());
        /// <summary>
        /// Only naked boundary loops become edges, one edge per loop; RhinoCommon lists every edge,
        /// interior ones included.
        /// </summary>
        public BrepEdgeList Edges => new BrepEdgeList(Mesh.GetNakedEdges().Select(pl => new BrepEdge(pl)));
        public BrepFaceList Faces => new BrepFaceList(this);
        public Curve[] DuplicateEdgeCurves() => Edges.Select(e => e.DuplicateCurve()).ToArray();

        public bool ClosestPoint(Point3d testPoint, out Point3d closestPoint, out ComponentIndex ci, out double s, out double t, double maximumDistance, out Vector3d normal)
        {
            closestPoint = Mesh.ClosestPoint(testPoint, out normal);
            // The component index and the s and t parameters are left empty here, while
            // RhinoCommon fills them from the face that was hit.
            ci = default;
            s = t = 0;
            return maximumDistance <= 0 || closestPoint.DistanceTo(testPoint) <= maximumDistance;
        }

        /// <summary>A plain stand-in for the fillet: the brep unchanged.</summary>
        public static Brep[] CreateFilletEdges(Brep brep, IEnumerable<int> edgeIndices, IEnumerable<double> startRadii, IEnumerable<double> endRadii, BlendType blendType, RailType railType, double tolerance) => new[] { (Brep)brep.Duplicate() };
        /// <summary>
        /// The whole brep is offset whatever face is given, and bothSides and createSolid are
        /// ignored.
        /// </summary>
        public static Brep CreateFromOffsetFace(BrepFace face, double offsetDistance, double offsetTolerance, bool bothSides, bool createSolid) => new Brep(face.Brep.Mesh.OffsetAlongNormals(offsetDistance));
        public static Brep[] CreateFromSweep(Curve rail1, Curve rail2, IEnumerable<Curve> shapes, bool closed, double tolerance) => new[] { new Brep(Mesh.Loft(new[] { rail1, rail2 })) };

        public static Brep[] JoinBreps(IEnumerable<Brep> brepsToJoin, double tolerance)
        {
            // All breps end up in one result whatever the tolerance, while RhinoCommon keeps
            // disjoint pieces apart.
            var joined = new Mesh();
            joined.Append(brepsToJoin.Where(b => b != null).Select(b => b.Mesh));
            return new[] { new Brep(joined) };
        }

        /// <summary>The faces grouped by how many of the closed cutters, seen along the normal, hold their centres.</summary>
        public Brep[] Split(IEnumerable<GeometryBase> cutters, Vector3d normal, bool planView, double intersectionTolerance)
        {
            var plane = Math.Abs(normal.Y) > 0.5 ? Plane.WorldZX : Math.Abs(normal.X) > 0.5 ? Plane.WorldYZ : Plane.WorldXY;
            var curves = cutters.OfType<Curve>().ToList();
            return Mesh.Faces.Items.GroupBy(f =>
            {
                var center = new BoundingBox(f.Select(i => Mesh.Vertices.Items[i])).Center;
                return curves.Count(c => c.Contains(center, plane, 0) == PointContainment.Inside);
            }).OrderBy(g => g.Key).Select(g =>
            {
                var piece = new Mesh();
                piece.Vertices.AddVertices(Mesh.Vertices.Items);
                foreach (var f in g) piece.Faces.Items.Add(f);
                piece.Compact();
                return new Brep(piece);
            }).ToArray();
        }
    }

    public class BrepEdge : Curve
    {
        internal BrepEdge(IEnumerable<Point3d> points) : base(points) { }
    }

    public class BrepFace
    {
        internal Brep Brep;
    }
}

namespace Rhino.Geometry.Collections
{
    public class MeshVertexList
    {
        internal readonly List<Point3d> Items = new List<Point3d>();
        public int Count => Items.Count;
        public Point3d this[int index] => Items[index];
        public int Add(Point3d vertex) { Items.Add(vertex); return Items.Count - 1; }
        public void AddVertices(IEnumerable<Point3d> vertices) => Items.AddRange(vertices);
    }

    /// <summary>Faces as four vertex indices; a triangle repeats its third.</summary>
    public class MeshFaceList
    {
        internal readonly List<int[]> Items = new List<int[]>();
        public int Count => Items.Count;
        public int AddFace(int vertex1, int vertex2, int vertex3) => AddFace(vertex1, vertex2, vertex3, vertex3);
        public int AddFace(int vertex1, int vertex2, int vertex3, int vertex4) { Items.Add(new[] { vertex1, vertex2, vertex3, vertex4 }); return Items.Count - 1; }
    }

    public class MeshFaceNormalList
    {
        readonly Mesh mesh;
        internal List<Vector3d> Items = new List<Vector3d>();
        internal MeshFaceNormalList(Mesh mesh) { this.mesh = mesh; }
        public int Count => Items.Count;
        public bool ComputeFaceNormals()
        {
            Items = mesh.Faces.Items.Select(mesh.FaceNormal).ToList();
            return true;
        }
    }

    public class MeshVertexNormalList
    {
        readonly Mesh mesh;
        internal List<Vector3d> Items = new List<Vector3d>();
        internal MeshVertexNormalList(Mesh mesh) { this.mesh = mesh; }
        public int Count => Items.Count;
        public bool ComputeNormals()
        {
            var sums = new Vector3d[mesh.Vertices.Count];
            foreach (var f in mesh.Faces.Items)
            {
                var normal = mesh.FaceNormal(f);
                foreach (int i in f.Distinct()) sums[i] = sums[i] + normal;
            }
            for (int i = 0; i < sums.Length; i++) sums[i].Unitize();
            Items = sums.ToList();
            return true;
        }
    }

    public class BrepEdgeList : IEnumerable<BrepEdge>
    {
        readonly List<BrepEdge> edges;
        internal BrepEdgeList(IEnumerable<BrepEdge> edges) { this.edges = edges.ToList(); }
        public int Count => edges.Count;
        public BrepEdge this[int index] => edges[index];
        public IEnumerator<BrepEdge> GetEnumerator() => edges.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class BrepFaceList
    {
        readonly Brep brep;
        internal BrepFaceList(Brep brep) { this.brep = brep; }
        /// <summary>
        /// Every index gives a face that stands for the whole brep, with no range check.
        /// </summary>
        public BrepFace this[int index] => new BrepFace { Brep = brep };
    }
}
