using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.PlugIns;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Child_Respiratory_Mask_Configurator.Tests
{
    /// <summary>What the tests share: the plug-in loaded as Rhino loads it, a fresh document, the command line, a face scan.</summary>
    static class Host
    {
        public static readonly string PlugInPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Child_Respiratory_Mask_Configurator.rhp");
        static bool loaded;

        /// <summary>Loads the plug-in once and starts a new document, as the panel finds it.</summary>
        public static void Start()
        {
            // The plug-in's types resolve only once it is loaded, so they are named in another method.
            if (!loaded) loaded = PlugIn.LoadPlugIn(PlugInPath, out _);
            RhinoApp.RunScript("_New", false);
            Reset();
        }

        static void Reset()
        {
            Models.Scan.SourceScanGUID = Guid.Empty;
            Models.Scan.ProcessedScanGUID = Guid.Empty;
            Models.Cushion.CushionGUID = Guid.Empty;
            Models.Cushion.LoadDefaults();
            Models.Landmarks.ResetAndRemoveLandmarkPoints();
        }

        /// <summary>Lines typed at the command line's prompts.</summary>
        public static void Type(params string[] lines) => Console.SetIn(new StringReader(string.Join("\n", lines) + "\n"));

        /// <summary>What the action writes on the command line.</summary>
        public static string Output(Action action)
        {
            var standard = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try { action(); }
            finally { Console.SetOut(standard); }
            return writer.ToString();
        }

        public static List<RhinoObject> Objects(string name = null) =>
            RhinoDoc.ActiveDoc.Objects.GetObjectList(new ObjectEnumeratorSettings { HiddenObjects = true, NameFilter = name }).ToList();

        /// <summary>
        /// The argument is a suffix: a new GUID followed by, say, ".3dm", so no two calls clash.
        /// </summary>
        public static string TempFile(string name) => Path.Combine(Path.GetTempPath(), Guid.NewGuid() + name);
    }

    /// <summary>
    /// A face-like height field facing -Y with a nose, tilted and moved away from the origin, and where its landmarks are.
    /// </summary>
    static class Face
    {
        public static readonly Dictionary<string, double[]> Landmarks = new Dictionary<string, double[]>
        {
            ["Glabella"] = new[] { 0.0, 12 }, ["Nasion"] = new[] { 0.0, 0 }, ["NasalAlaLeft"] = new[] { 14.0, -30 },
            ["NasalAlaRight"] = new[] { -14.0, -30 }, ["Pronasale"] = new[] { 0.0, -25 }, ["CheilionLeft"] = new[] { 22.0, -50 },
            ["CheilionRight"] = new[] { -22.0, -50 }, ["Pogonion"] = new[] { 0.0, -75 },
        };

        /// <summary>
        /// A shallow bowl with a Gaussian nose of depth 20 at u = 0, w = -25 (Pronasale): there
        /// Depth = 0.002 * 625 - 20 = -18.75, pointing toward -Y.
        /// </summary>
        static double Depth(double u, double w) => 0.006 * u * u + 0.002 * w * w - 20 * Math.Exp(-(u * u / 64 + (w + 25) * (w + 25) / 196));

        public static Point3d At(double u, double w, double inFront = 0)
        {
            // Subtracting inFront moves the point toward -Y, in front of the surface; rotations
            // and the move keep that distance.
            var p = new Point3d(u, Depth(u, w) - inFront, w);
            p.Transform(Transform.Rotation(0.2, Vector3d.ZAxis, Point3d.Origin));
            p.Transform(Transform.Rotation(0.25, Vector3d.XAxis, Point3d.Origin));
            // Both rotations are about the origin, so they must come before the move.
            p.Transform(Transform.Translation(30, 40, -20));
            return p;
        }

        public static Mesh Scan(double scale = 1)
        {
            var mesh = new Mesh();
            // A grid of step 3: u runs from -60 to 60 and w from -90 to 42, covering every
            // landmark.
            const int columns = 41, rows = 45;
            for (int j = 0; j < rows; j++)
                for (int i = 0; i < columns; i++) mesh.Vertices.Add(At((-60 + 3 * i) * scale, (-90 + 3 * j) * scale));
            for (int j = 0; j + 1 < rows; j++)
                for (int i = 0; i + 1 < columns; i++) mesh.Faces.AddFace(j * columns + i, j * columns + i + 1, (j + 1) * columns + i + 1, (j + 1) * columns + i);
            return mesh;
        }

        /// <summary>The face and two small noise meshes of different sizes, as an imported scan.</summary>
        public static void Import(bool noise = true)
        {
            RhinoDoc.ActiveDoc.Objects.AddMesh(Scan(), new ObjectAttributes());
            if (!noise) return;
            RhinoDoc.ActiveDoc.Objects.AddMesh(Mesh.CreateFromSphere(new Sphere(new Point3d(200, 0, 0), 3), 8, 8), new ObjectAttributes());
            // Spheres of radius 3 and 5 far to either side give Clean Scan parts other than the
            // face to remove.
            RhinoDoc.ActiveDoc.Objects.AddMesh(Mesh.CreateFromSphere(new Sphere(new Point3d(-200, 0, 0), 5), 8, 8), new ObjectAttributes());
        }

        /// <summary>Clean Scan, then each landmark button with a point typed just in front of the face.</summary>
        public static void CleanAndSetLandmarks()
        {
            Models.Scan.ProcessScan();
            SetLandmarks(Landmarks.Count);
        }

        /// <summary>The first landmark buttons, each with a point typed just in front of the face.</summary>
        public static void SetLandmarks(int count)
        {
            foreach (var landmark in Landmarks.Take(count))
            {
                var p = At(landmark.Value[0], landmark.Value[1], 1);
                // Invariant formatting, so a culture with a decimal comma cannot corrupt the
                // "x,y,z" input.
                Host.Type(FormattableString.Invariant($"{p.X},{p.Y},{p.Z}"));
                Models.Landmarks.SetLandmarkPoint(landmark.Key);
            }
        }
    }
}
