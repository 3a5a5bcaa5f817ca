// Stand-in for Rhino's document (RhinoDoc, Rhino.DocObjects and their tables), Rhino.FileIO and the display
// calls. Rhino itself can't be had here: the document is plain lists; .3dm files go through stubs/3dm/io3dm.js.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.FileIO;
using Rhino.Geometry;

namespace Rhino
{
    public class RhinoDoc
    {
        static RhinoDoc activeDoc = new RhinoDoc();
        public static RhinoDoc ActiveDoc => activeDoc;
        public ObjectTable Objects { get; } = new ObjectTable();
        public LayerTable Layers { get; } = new LayerTable();
        public MaterialTable Materials { get; } = new MaterialTable();
        public ViewTable Views { get; } = new ViewTable();
        /// <summary>
        /// This stub returns a fixed value, where RhinoCommon returns the tolerance set in the
        /// document's unit settings.
        /// </summary>
        public double ModelAbsoluteTolerance => 0.001;
        internal string Path;

        /// <summary>Rhino's _New: an empty document.</summary>
        internal static void New() { activeDoc = new RhinoDoc(); }

        /// <summary>Rhino's _Open: the file's layers and objects in a new document.</summary>
        internal static bool Open(string path)
        {
            var file = File3dm.Read(path);
            if (file == null) return false;
            New();
            activeDoc.Path = path;
            activeDoc.Layers.Items.Clear();
            activeDoc.Layers.Items.AddRange(file.Layers);
            foreach (var o in file.Objects) activeDoc.Objects.Add(o.Geometry, o.Attributes);
            return true;
        }

        internal bool Write(string path, IEnumerable<RhinoObject> objects) => File3dm.Write(path, Layers.Items, objects.Select(o => new File3dmObject(o.Geometry, o.Attributes)));
    }
}

namespace Rhino.DocObjects
{
    [Flags]
    public enum ObjectType : uint { None = 0, Curve = 4, Brep = 16, Mesh = 32, SubD = 0x40000000 }
    public enum ObjectMode { Normal = 0, Hidden = 1, Locked = 2 }
    public enum ObjectMaterialSource { MaterialFromLayer = 0, MaterialFromObject = 1 }

    public abstract class ModelComponent
    {
        public int Index { get; internal set; } = -1;
    }

    public class Layer : ModelComponent
    {
        public string Name { get; set; }
        public System.Drawing.Color Color { get; set; }
        public bool IsVisible { get; set; } = true;
        public bool IsLocked { get; set; }
    }

    public class Material
    {
        public string Name { get; set; }
        public System.Drawing.Color DiffuseColor { get; set; }
        public double Transparency { get; set; }
        /// <summary>
        /// This stub does nothing and returns true, where RhinoCommon pushes the changes to the
        /// document's material table.
        /// </summary>
        public bool CommitChanges() => true;
    }

    public class ObjectAttributes
    {
        public string Name { get; set; }
        public int LayerIndex { get; set; }
        public ObjectMode Mode { get; set; }
        public System.Drawing.Color ObjectColor { get; set; }
        public int MaterialIndex { get; set; } = -1;
        public ObjectMaterialSource MaterialSource { get; set; }
        internal Rhino.Display.DisplayModeDescription DisplayMode;

        public bool SetDisplayModeOverride(Rhino.Display.DisplayModeDescription mode)
        {
            DisplayMode = mode;
            return mode != null;
        }

        internal ObjectAttributes Duplicate() => (ObjectAttributes)MemberwiseClone();
    }

    public class RhinoObject
    {
        internal RhinoObject(GeometryBase geometry, ObjectAttributes attributes)
        {
            Geometry = geometry;
            Attributes = attributes;
        }

        public Guid Id { get; } = Guid.NewGuid();
        public GeometryBase Geometry { get; internal set; }
        public ObjectAttributes Attributes { get; }
        public string Name => Attributes.Name;
        public bool IsSelected { get; internal set; }
        public bool CommitChanges() => true;

        public Mesh[] GetMeshes(MeshType meshType)
        {
            switch (Geometry)
            {
                case Mesh mesh: return new[] { mesh };
                case SubD subd: return new[] { subd.Mesh };
                case Brep brep: return new[] { brep.Mesh };
                default: return new Mesh[0];
            }
        }
    }

    /// <summary>Normal, locked and active objects by default; hidden ones only with HiddenObjects.</summary>
    public class ObjectEnumeratorSettings
    {
        public bool NormalObjects { get; set; } = true;
        public bool LockedObjects { get; set; } = true;
        public bool HiddenObjects { get; set; }
        public bool ActiveObjects { get; set; } = true;
        public bool ReferenceObjects { get; set; }
        public ObjectType ObjectTypeFilter { get; set; }
        public int LayerIndexFilter { get; set; } = -1;
        public string NameFilter { get; set; }

        internal bool Matches(RhinoObject o)
        {
            var mode = o.Attributes.Mode;
            // This stub ignores ReferenceObjects, and a false ActiveObjects excludes every object.
            // In RhinoCommon, these two flags select active objects and reference objects
            // separately.
            return ActiveObjects
                && (mode == ObjectMode.Normal ? NormalObjects : mode == ObjectMode.Hidden ? HiddenObjects : LockedObjects)
                && (ObjectTypeFilter == ObjectType.None || (ObjectTypeFilter & o.Geometry.ObjectType) != 0)
                && (LayerIndexFilter < 0 || o.Attributes.LayerIndex == LayerIndexFilter)
                && (NameFilter == null || NameFilter == o.Name);
        }
    }
}

namespace Rhino.DocObjects.Tables
{
    public class ObjectTable
    {
        readonly List<RhinoObject> objects = new List<RhinoObject>();

        public Guid Add(GeometryBase geometry, ObjectAttributes attributes)
        {
            var o = new RhinoObject(geometry.Duplicate(), (attributes ?? new ObjectAttributes()).Duplicate());
            objects.Add(o);
            return o.Id;
        }

        public Guid AddBrep(Brep brep, ObjectAttributes attributes) => Add(brep, attributes);
        public Guid AddCurve(Curve curve) => Add(curve, null);
        public Guid AddCurve(Curve curve, ObjectAttributes attributes) => Add(curve, attributes);
        public Guid AddMesh(Mesh mesh, ObjectAttributes attributes) => Add(mesh, attributes);
        public Guid AddSubD(SubD subD) => Add(subD, null);
        public Guid AddSubD(SubD subD, ObjectAttributes attributes) => Add(subD, attributes);
        public bool Delete(RhinoObject item) => objects.Remove(item);
        public RhinoObject FindId(Guid id) => objects.FirstOrDefault(o => o.Id == id);
        public GeometryBase FindGeometry(Guid id) => FindId(id)?.Geometry;
        public IEnumerable<RhinoObject> GetObjectList(ObjectEnumeratorSettings settings) => objects.Where(settings.Matches).ToList();
        internal IEnumerable<RhinoObject> All => objects;

        public bool Replace(Guid objectId, Mesh mesh)
        {
            var o = FindId(objectId);
            if (o != null) o.Geometry = mesh.Duplicate();
            return o != null;
        }

        public bool Select(Guid objectId)
        {
            var o = FindId(objectId);
            if (o != null) o.IsSelected = true;
            return o != null;
        }

        public int UnselectAll()
        {
            int count = objects.Count(o => o.IsSelected);
            objects.ForEach(o => o.IsSelected = false);
            return count;
        }

        /// <summary>Transforms the object in place; it keeps its id.</summary>
        public Guid Transform(Guid objectId, Transform xform, bool deleteOriginal)
        {
            // deleteOriginal is ignored here, so even when it is false no copy is added. In
            // RhinoCommon, false keeps the original and adds a transformed copy with a new id.
            var o = FindId(objectId);
            if (o == null) return Guid.Empty;
            o.Geometry.Transform(xform);
            return o.Id;
        }
    }

    public class LayerTable
    {
        internal readonly List<Layer> Items = new List<Layer> { new Layer { Name = "Default", Index = 0 } };
        public Layer this[int index] => Items[index];
        public Layer FindName(string layerName, int startIndex) => Items.Skip(Math.Max(0, startIndex)).FirstOrDefault(l => l.Name == layerName);

        public int Add(Layer layer)
        {
            if (string.IsNullOrEmpty(layer.Name) || FindName(layer.Name, 0) != null) return -1;
            layer.Index = Items.Count;
            Items.Add(layer);
            return layer.Index;
        }
    }

    public class MaterialTable
    {
        readonly List<Material> items = new List<Material>();
        public Material this[int index] => items[index];

        public int Add()
        {
            items.Add(new Material());
            return items.Count - 1;
        }
    }

    /// <summary>No views are drawn here.</summary>
    public class ViewTable
    {
        public void Redraw() { }
    }
}

namespace Rhino.Display
{
    public class DisplayModeDescription
    {
        public string EnglishName { get; private set; }
        /// <summary>
        /// This stub gives a new description for any name and never null, unlike RhinoCommon, which
        /// returns null for a name it does not know.
        /// </summary>
        public static DisplayModeDescription FindByName(string englishName) => new DisplayModeDescription { EnglishName = englishName };
    }
}

namespace Rhino.FileIO
{
    public class File3dmObject
    {
        internal File3dmObject(GeometryBase geometry, ObjectAttributes attributes)
        {
            Geometry = geometry;
            Attributes = attributes;
        }

        public GeometryBase Geometry { get; }
        public string Name => Attributes.Name;
        internal ObjectAttributes Attributes { get; }
    }

    public class File3dmObjectTable : IEnumerable<File3dmObject>
    {
        internal readonly List<File3dmObject> Items = new List<File3dmObject>();
        public int Count => Items.Count;
        public IEnumerator<File3dmObject> GetEnumerator() => Items.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A .3dm file's layers and objects, read and written by stubs/3dm/io3dm.js (npm rhino3dm).</summary>
    public class File3dm
    {
        public File3dmObjectTable Objects { get; } = new File3dmObjectTable();
        internal readonly List<Layer> Layers = new List<Layer>();

        static string Node(string verb, string path, string input)
        {
            var script = typeof(File3dm).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "Io3dmScript").Value;
            var info = new ProcessStartInfo("node", $"\"{script}\" {verb} \"{path}\"")
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true,
            };
            using (var process = Process.Start(info))
            {
                process.StandardInput.Write(input);
                process.StandardInput.Close();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode == 0 ? output : null;
            }
        }

        /// <summary>
        /// Only layer names and visibility, each object's layer, hidden flag and name, and curve
        /// points or mesh vertices and faces are read. Colours, materials and the rest of the .3dm
        /// file are lost, which RhinoCommon's File3dm.Read would keep.
        /// </summary>
        public static File3dm Read(string path)
        {
            if (!File.Exists(path)) return null;
            var output = Node("read", path, "");
            if (output == null) return null;
            var file = new File3dm();
            List<Point3d> points = null;
            Mesh mesh = null;
            ObjectAttributes attributes = null;
            void Flush()
            {
                if (mesh != null) file.Objects.Items.Add(new File3dmObject(mesh, attributes));
                else if (points != null) file.Objects.Items.Add(new File3dmObject(new NurbsCurve(points), attributes));
                mesh = null;
                points = null;
            }
            foreach (var line in output.Split('\n'))
            {
                var words = line.Split(' ');
                double Number(int i) => double.Parse(words[i], CultureInfo.InvariantCulture);
                switch (words[0])
                {
                    case "L":
                        file.Layers.Add(new Layer { IsVisible = words[1] == "1", Name = string.Join(" ", words.Skip(2)), Index = file.Layers.Count });
                        break;
                    case "O":
                        Flush();
                        attributes = new ObjectAttributes { LayerIndex = int.Parse(words[2]), Mode = words[3] == "1" ? ObjectMode.Hidden : ObjectMode.Normal, Name = string.Join(" ", words.Skip(4)) };
                        if (words[1] == "M") mesh = new Mesh(); else points = new List<Point3d>();
                        break;
                    case "V":
                        mesh.Vertices.Add(new Point3d(Number(1), Number(2), Number(3)));
                        break;
                    case "P":
                        points.Add(new Point3d(Number(1), Number(2), Number(3)));
                        break;
                    case "F":
                        mesh.Faces.AddFace(int.Parse(words[1]), int.Parse(words[2]), int.Parse(words[3]), int.Parse(words[4]));
                        break;
                }
            }
            Flush();
            return file;
        }

        /// <summary>Writes the layers and the objects; a SubD or a Brep is written as its mesh.</summary>
        internal static bool Write(string path, IEnumerable<Layer> layers, IEnumerable<File3dmObject> objects)
        {
            var lines = layers.Select(l => $"L {(l.IsVisible ? 1 : 0)} {l.Name}").ToList();
            string F(double x) => x.ToString("R", CultureInfo.InvariantCulture);
            string P(string kind, Point3d p) => $"{kind} {F(p.X)} {F(p.Y)} {F(p.Z)}";
            foreach (var o in objects)
            {
                var a = o.Attributes;
                var head = $"{a.LayerIndex} {(a.Mode == ObjectMode.Hidden ? 1 : 0)} {a.Name}";
                if (o.Geometry is Curve curve)
                {
                    lines.Add("O C " + head);
                    lines.AddRange(curve.Points.Select(p => P("P", p)));
                    continue;
                }
                var mesh = o.Geometry is Mesh m ? m : o.Geometry is SubD s ? s.Mesh : ((Brep)o.Geometry).Mesh;
                lines.Add("O M " + head);
                lines.AddRange(mesh.Vertices.Items.Select(p => P("V", p)));
                lines.AddRange(mesh.Faces.Items.Select(f => "F " + string.Join(" ", f)));
            }
            return Node("write", path, string.Join("\n", lines) + "\n") != null;
        }
    }
}
