// Stand-in for Rhino's host side of RhinoCommon: RhinoApp (command line and scripts), plug-ins and their loader,
// commands, panels and point picking. Rhino itself can't be had here; the command line is standard input and output.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Rhino.Commands;
using Rhino.Geometry;

namespace Rhino
{
    public static class RhinoApp
    {
        public static void WriteLine(string message) => Console.WriteLine(message);

        internal static string Prompt(string prompt)
        {
            Console.WriteLine(prompt);
            return Console.ReadLine()?.Trim();
        }

        /// <summary>Runs a command by name; the file commands take their file name from the next input line.</summary>
        public static bool RunScript(string script, bool echo)
        {
            // echo is ignored, and every word after the command name is dropped. Only the names
            // handled here and registered plug-in commands run, and _Zoom and _SetDisplayMode
            // succeed without doing anything.
            var name = script.Split(' ')[0];
            var doc = RhinoDoc.ActiveDoc;
            switch (name)
            {
                case "_New":
                    RhinoDoc.New();
                    return true;
                case "_Zoom":
                case "_SetDisplayMode":
                    return true;
                case "_Open":
                    var open = Prompt("File to open:");
                    return !string.IsNullOrEmpty(open) && RhinoDoc.Open(open);
                case "_Save":
                    var save = doc.Path ?? Prompt("File to save:");
                    if (string.IsNullOrEmpty(save)) return false;
                    doc.Path = save;
                    doc.Write(save, doc.Objects.All);
                    return true;
                case "Export":
                    var export = Prompt("File to export:");
                    return !string.IsNullOrEmpty(export) && doc.Objects.All.Any(o => o.IsSelected) && doc.Write(export, doc.Objects.All.Where(o => o.IsSelected));
            }
            var command = Command.Registered.FirstOrDefault(c => c.EnglishName == name);
            if (command == null)
            {
                WriteLine("Unknown command: " + script);
                return false;
            }
            try
            {
                return command.Run(doc) == Result.Success;
            }
            catch (Exception e)
            {
                WriteLine($"Command {name} could not run here: {Runtime.HostUtils.Reason(e)}");
                return false;
            }
        }
    }
}

namespace Rhino.Runtime
{
    public static class HostUtils
    {
        internal static bool OleAlerts = true;
        public static void DisplayOleAlerts(bool display) { OleAlerts = display; }

        /// <summary>The innermost message: a missing WPF assembly shows as a load failure.</summary>
        internal static string Reason(Exception e)
        {
            while (e.InnerException != null) e = e.InnerException;
            return e.GetType().Name + ": " + e.Message;
        }
    }
}

namespace Rhino.PlugIns
{
    public enum LoadReturnCode { Success = 1, ErrorShowDialog = 2, ErrorNoDialog = 3 }

    public class PersistentSettings
    {
        /// <summary>
        /// Values live only in memory for this process, unlike RhinoCommon, whose plug-in settings
        /// persist between sessions.
        /// </summary>
        readonly Dictionary<string, double> doubles = new Dictionary<string, double>();
        public void SetDouble(string key, double value) { doubles[key] = value; }
        public bool TryGetDouble(string key, out double value) => doubles.TryGetValue(key, out value);
    }

    public abstract class PlugIn
    {
        static readonly List<PlugIn> loaded = new List<PlugIn>();
        PersistentSettings settings;

        protected PlugIn() { }

        public Assembly Assembly => GetType().Assembly;
        public Guid Id => Guid.Parse(Assembly.GetCustomAttribute<System.Runtime.InteropServices.GuidAttribute>().Value);
        public string Name => Assembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title ?? Assembly.GetName().Name;
        public PersistentSettings Settings => settings ?? (settings = new PersistentSettings());

        public static PlugIn Find(Guid pluginId) => loaded.FirstOrDefault(p => p.Id == pluginId);
        public static Guid IdFromName(string pluginName) => loaded.FirstOrDefault(p => p.Name == pluginName)?.Id ?? Guid.Empty;

        protected virtual LoadReturnCode OnLoad(ref string errorMessage) => LoadReturnCode.Success;

        /// <summary>
        /// Loads a plug-in as Rhino does: constructs it, registers it, calls OnLoad, and creates its commands.
        /// Where the constructor needs what this machine lacks (WPF), it says so and registers the plug-in without it.
        /// </summary>
        public static bool LoadPlugIn(string path, out Guid plugInId)
        {
            var assembly = Assembly.LoadFrom(path);
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) => new AssemblyName(args.Name).Name == assembly.GetName().Name ? assembly : null;
            Type[] types;
            try { types = assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            var plugIn = (PlugIn)Create(types.First(t => typeof(PlugIn).IsAssignableFrom(t)));
            loaded.Add(plugIn);
            plugInId = plugIn.Id;
            string message = "";
            if (plugIn.OnLoad(ref message) != LoadReturnCode.Success)
            {
                RhinoApp.WriteLine($"{plugIn.Name} failed to load: {message}");
                return false;
            }
            foreach (var type in types.Where(t => typeof(Command).IsAssignableFrom(t) && !t.IsAbstract)) Command.Registered.Add((Command)Create(type));
            RhinoApp.WriteLine($"{plugIn.Name} loaded from {path}");
            return true;
        }

        static object Create(Type type)
        {
            try
            {
                return Activator.CreateInstance(type);
            }
            catch (Exception e)
            {
                RhinoApp.WriteLine($"{type.Name}'s constructor could not run here ({Runtime.HostUtils.Reason(e)}); registered without it");
                return FormatterServices.GetUninitializedObject(type);
            }
        }
    }
}

namespace Rhino.Commands
{
    public enum Result { Success = 0, Cancel = 1, Nothing = 2, Failure = 3 }
    public enum RunMode { Interactive = 0, Scripted = 1 }

    public abstract class Command
    {
        internal static readonly List<Command> Registered = new List<Command>();
        protected Command() { }
        public abstract string EnglishName { get; }
        protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);
        /// <summary>
        /// Every command runs in Scripted mode here, so a command's interactive branches are never
        /// taken.
        /// </summary>
        internal Result Run(RhinoDoc doc) => RunCommand(doc, RunMode.Scripted);
    }
}

namespace Rhino.UI
{
    public enum PanelType { PerDoc = 0, System = 1 }

    public static class Panels
    {
        static readonly Dictionary<Guid, Type> registered = new Dictionary<Guid, Type>();
        static readonly Dictionary<Guid, object> open = new Dictionary<Guid, object>();

        /// <summary>
        /// This stub ignores the caption, icon and panel type.
        /// </summary>
        public static void RegisterPanel(PlugIns.PlugIn plugIn, Type type, string caption, System.Drawing.Icon icon, PanelType panelType) { registered[type.GUID] = type; }

        /// <summary>Creates the registered panel the first time it is opened.</summary>
        public static void OpenPanel(Guid panelId)
        {
            if (registered.TryGetValue(panelId, out var type) && !open.ContainsKey(panelId)) open[panelId] = Activator.CreateInstance(type);
        }
    }
}

namespace Rhino.Input
{
    public enum GetResult { NoResult = 0, Cancel = 1, Nothing = 2, Point = 8 }
}

namespace Rhino.Input.Custom
{
    /// <summary>Reads a point typed as x,y,z on the command line; anything else cancels.</summary>
    public class GetPoint
    {
        Point3d point = Point3d.Unset;

        /// <summary>
        /// This stub only checks that the mesh is not null, and the typed point is not constrained
        /// to the mesh as it would be in RhinoCommon.
        /// </summary>
        public bool Constrain(Mesh mesh, bool allowPickingPointOffObject) => mesh != null;

        public GetResult Get()
        {
            var words = (RhinoApp.Prompt("Pick a point (x,y,z):") ?? "").Split(',');
            var numbers = words.Select(w => double.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out double x) ? x : double.NaN).ToArray();
            point = numbers.Length == 3 && !numbers.Any(double.IsNaN) ? new Point3d(numbers[0], numbers[1], numbers[2]) : Point3d.Unset;
            return point.IsValid ? GetResult.Point : GetResult.Cancel;
        }

        public Point3d Point() => point;
    }
}
