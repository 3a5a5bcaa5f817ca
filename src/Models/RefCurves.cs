using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.FileIO;
using Child_Respiratory_Mask_Configurator.ViewModels;
using static Child_Respiratory_Mask_Configurator.ViewModels.Settings;
using Rhino.PlugIns;
using Rhino.Geometry.Intersect;

namespace Child_Respiratory_Mask_Configurator.Models
{
    /// <summary>
    /// Manages reference curves for respiratory mask sizing configurations.
    /// Handles loading from file, curve dimension calculations, and startpoint positioning.
    /// </summary>
    public class RefCurves
    {
        #region Public Static Properties

        /// <summary>
        /// Reference curve for mask size 1 (H55 × W55).
        /// </summary>
        public static Curve RefCurveSize1 { get; set; }

        /// <summary>
        /// Reference curve for mask size 2 (H57 × W63).
        /// </summary>
        public static Curve RefCurveSize2 { get; set; }

        /// <summary>
        /// Reference curve for mask size 3 (H64 × W57).
        /// </summary>
        public static Curve RefCurveSize3 { get; set; }

        /// <summary>
        /// Reference curve for mask size 4 (H65 × W65).
        /// </summary>
        public static Curve RefCurveSize4 { get; set; }

        /// <summary>
        /// Reference curve for mask size 5 (H70 × W59).
        /// </summary>
        public static Curve RefCurveSize5 { get; set; }

        /// <summary>
        /// Reference curve for mask size 6 (H74 × W67).
        /// </summary>
        public static Curve RefCurveSize6 { get; set; }

        /// <summary>
        /// Reference curve for mask size 7 (H78 × W61).
        /// </summary>
        public static Curve RefCurveSize7 { get; set; }

        /// <summary>
        /// Reference curve for mask size 8 (H83 × W66).
        /// </summary>
        public static Curve RefCurveSize8 { get; set; }

        /// <summary>
        /// List of widths for all reference curves.
        /// </summary>
        public static List<double> RefCurveWidths { get; set; }

        /// <summary>
        /// List of heights for all reference curves.
        /// </summary>
        public static List<double> RefCurveHeights { get; set; }

        /// <summary>
        /// List of descriptive names for each reference curve size.
        /// </summary>
        public static List<string> RefNames { get; set; }

        #endregion

        #region Public methods

        /// <summary>
        /// Gets a reference curve by size index.
        /// </summary>
        /// <param name="Size">Size index (0-7).</param>
        /// <returns>The reference curve for the specified size.</returns>
        public static Curve GetCurve(int Size)
        {
            // Size is zero-based: 0 gives RefCurveSize1 and 7 gives RefCurveSize8. Any other
            // value, negative included, also falls through to RefCurveSize8. The result is a copy
            // with its seam moved, and the stored curve stays as loaded.
            if (Size == 0) { return SetStartPointOnYPlane(RefCurveSize1); }
            else if (Size == 1) { return SetStartPointOnYPlane(RefCurveSize2); }
            else if (Size == 2) { return SetStartPointOnYPlane(RefCurveSize3); }
            else if (Size == 3) { return SetStartPointOnYPlane(RefCurveSize4); }
            else if (Size == 4) { return SetStartPointOnYPlane(RefCurveSize5); }
            else if (Size == 5) { return SetStartPointOnYPlane(RefCurveSize6); }
            else if (Size == 6) { return SetStartPointOnYPlane(RefCurveSize7); }
            else { return SetStartPointOnYPlane(RefCurveSize8); }
        }

        /// <summary>
        /// Loads reference curves from the RefCurves.3dm file in the Assets folder.
        /// Curves are raised by the cushion thickness on the Z-axis and dimensions are calculated.
        /// </summary>
        public static void LoadRefCurvesFromFile()
        {
            // The plugin is located by its registered name. The 3dm file is expected in an Assets
            // folder beside the plugin assembly.
            PlugIn plugIn = PlugIn.Find(PlugIn.IdFromName("Child Respiratory Mask Configurator"));
            if(plugIn != null) 
            {
                string pluginDirectory = Path.GetDirectoryName(plugIn.Assembly.Location);
                string assetsFolderPath = Path.Combine(pluginDirectory, "Assets");
                string filePath = Path.Combine(assetsFolderPath, "RefCurves.3dm");
                File3dm FileRefCurves = File3dm.Read(filePath);

                if (FileRefCurves.Objects.Count > 0)
                {
                    foreach (File3dmObject f in FileRefCurves.Objects)
                    {
                        // Objects are matched by exact name, and anything else in the file is
                        // ignored. A size absent from the file keeps whatever curve its property
                        // held before. The cast assumes each named object holds curve geometry.
                        if (f.Name == "RefCurveSize1")
                        {
                            Curve curve = (Curve)f.Geometry;
                            // Raising the curve along Z by the cushion extrusion thickness moves
                            // it without changing its extents, so the widths and heights computed
                            // below are unaffected.
                            curve.Translate(new Vector3d(0, 0, Cushion.ExtrusionThickness));

                            RefCurveSize1 = curve;
                        }
                        else if (f.Name == "RefCurveSize2")
                        {
                            Curve curve = (Curve)f.Geometry;
                            curve.Translate(new Vector3d(0, 0, Cushion.ExtrusionThickness));

                            RefCurveSize2 = curve;
                        }
                        else if (f.Name == "RefCurveSize3")
                        {
                            Curve curve = (Curve)f.Geometry;
                            curve.Translate(new Vector3d(0, 0, Cushion.ExtrusionThickness));

                            RefCurveSize3 = curve;
                        }
                        else if (f.Name == "RefCurveSize4")
                        {
                            Curve curve = (Curve)f.Geometry;
                            curve.Translate(new Vector3d(0, 0, Cushion.ExtrusionThickness));

                            RefCurveSize4 = curve;
                        }
                        else if (f.Name == "RefCurveSize5")
                        {
                            Curve curve = (Curve)f.Geometry;
                            curve.Translate(new Vector3d(0, 0, Cushion.ExtrusionThickness));

                            RefCurveSize5 = curve;
                        }
                        else if (f.Name == "RefCurveSize6")
                        {
                            Curve curve = (Curve)f.Geometry;
                            curve.Translate(new Vector3d(0, 0, Cushion.ExtrusionThickness));

                            RefCurveSize6 = curve;
                        }
                        else if (f.Name == "RefCurveSize7")
                        {
                            Curve curve = (Curve)f.Geometry;
                            curve.Translate(new Vector3d(0, 0, Cushion.ExtrusionThickness));

                            RefCurveSize7 = curve;
                        }
                        else if (f.Name == "RefCurveSize8")
                        {
                            Curve curve = (Curve)f.Geometry;
                            curve.Translate(new Vector3d(0, 0, Cushion.ExtrusionThickness));

                            RefCurveSize8 = curve;
                        }
                    }
                    // Dimensions are recomputed only when the file held at least one object. All
                    // eight curve properties must be set by this point.
                    PopulateCurveDimensions();
                }
            }
            else { RhinoApp.WriteLine("Couldn't Find Plugin and RefCurves are not loaded"); }            
        }

        /// <summary>
        /// Loads reference names for all mask sizes.
        /// </summary>
        public static void LoadRefNames()
        {
            List<string> names = new List<string>();

            // Position in this list is the size index GetCurve takes, so the order must follow
            // RefCurveSize1 to RefCurveSize8. The H and W figures are fixed labels; nothing
            // derives them from the curves.
            names.Add("Size 1 - H55 - W55");
            names.Add("Size 2 - H57 - W63");
            names.Add("Size 3 - H64 - W57");
            names.Add("Size 4 - H65 - W65");
            names.Add("Size 5 - H70 - W59");
            names.Add("Size 6 - H74 - W67");
            names.Add("Size 7 - H78 - W61");
            names.Add("Size 8 - H83 - W66");

            RefNames = names;
        }

        /// <summary>
        /// Calculates and populates dimensions (width and height) for all reference curves.
        /// </summary>
        public static void PopulateCurveDimensions()
        {
            List<Curve> refCurves = new List<Curve>() { RefCurveSize1, RefCurveSize2, RefCurveSize3, RefCurveSize4, RefCurveSize5, RefCurveSize6, RefCurveSize7, RefCurveSize8 };
            List<double> widths = new List<double>();
            List<double> heights = new List<double>();

            foreach (Curve c in refCurves)
            {
                // An invalid curve is skipped without a placeholder. That shifts every later
                // entry, so the list index no longer matches the size index.
                if (c.IsValid)
                {
                    // Width is the X extent and height the Z extent of the bounding box, so each
                    // curve is taken to span X and Z. Example: a box from (-30, 0, 5) to (30, 0,
                    // 62) gives width 60 and height 57.
                    widths.Add(c.GetBoundingBox(false).Diagonal.X);
                    heights.Add(c.GetBoundingBox(false).Diagonal.Z);
                }
                else { RhinoApp.WriteLine("Invalid curve found"); }
            }
            RefCurveWidths = widths;
            RefCurveHeights = heights;
        }

        /// <summary>
        /// Sets the start point of a curve on its intersection with the 0-plane
        /// in the YZ plane.
        /// </summary>
        /// <param name="inputCurve">The curve to process.</param>
        /// <returns>The curve with adjusted start point on YZ plane.</returns>
        public static Curve SetStartPointOnYPlane(Curve inputCurve)
        {
            // The work is done on a duplicate so the stored reference curve keeps its original
            // seam.
            Curve modifiedCurve = inputCurve.DuplicateCurve();
            List<Point3d> points = new List<Point3d>();
            SortedList<double, Point3d> sortedPoints = new SortedList<double, Point3d>();

            // World YZ is the plane x = 0, and 0.1 is the intersection tolerance.
            CurveIntersections intersections = Rhino.Geometry.Intersect.Intersection.CurvePlane(modifiedCurve, Plane.WorldYZ, 0.1);
            
            if(intersections != null)
            {
                foreach (IntersectionEvent i in intersections)
                {
                    points.Add(i.PointA);
                    // Points are keyed by Z, so two intersections at exactly the same height would
                    // make Add throw, because SortedList keys must be unique.
                    sortedPoints.Add(i.PointA.Z, i.PointA);
                }
                sortedPoints.Reverse();

                // SortedList keeps its keys ascending, so Values[0] is the intersection with the
                // lowest Z. ChangeClosedCurveSeam only acts on a closed curve.
                modifiedCurve.ClosestPoint(sortedPoints.Values[0], out double t);
                modifiedCurve.ChangeClosedCurveSeam(t);
            }
            else {  RhinoApp.WriteLine("inputCurve did not cross YZ plane, startpoint not set"); }
            

            return modifiedCurve;
        }
        #endregion
    }
}
