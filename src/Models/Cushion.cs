/*
 * Builds a parametric mask cushion in the active Rhino document from the processed scan mesh, the
 * face landmarks and a reference base curve picked by size index, and advises a size by comparing
 * landmark distances with the reference sizes. Each of the three builders (filleted Brep,
 * loft-based SubD, mesh-based SubD) first regenerates the face curves: a landmark outline laid
 * flat in the world ZX plane and an inner copy offset by the flange width, both projected along Y
 * onto the scan. Intermediate curves pass between steps through static fields, so the curve
 * generation and the BaseCurve lookup must run first.
 */
#pragma warning disable 618

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Child_Respiratory_Mask_Configurator.Models;
using Child_Respiratory_Mask_Configurator.ViewModels;

using Rhino;
using Rhino.Collections;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Geometry.Intersect;

using System.ComponentModel.Design;
using System.Reflection;
using Rhino.Commands;

namespace Child_Respiratory_Mask_Configurator.Models;

/// <summary>
/// Static-only holder of the cushion parameters, the intermediate geometry and the document id of
/// the built cushion; nothing is kept per instance.
/// </summary>
public class Cushion
{

    #region Props/Fields

    // Parametric Cushion
    public static int ChosenSize { get; set; } = 0;
    /// <summary>
    /// Zero-based index of the reference size with the smallest deviation, set by
    /// CalculateSizeAdvice; it is printed one-based.
    /// </summary>
    public static int AdviceSize { get; set; } = 0;

    /// <summary>
    /// One entry per reference size, all true after a successful advice run and an empty list when
    /// the reference data is missing or the calculation throws.
    /// </summary>
    public static List<Boolean> GoodSize { get; set; } = new List<Boolean>();

    // Utility
    public static int FaceFlangeWidth = 8;
    /// <summary>
    /// Distance the face flange top is offset away from the flange width curve; it also pushes the
    /// outer offset surface down along -Y. It stays 0 until LoadDefaults runs.
    /// </summary>
    public static double FaceFlangeThickness { get; set; }
    public static double DefaultFaceFlangeThickness = 3;
    /// <summary>
    /// Flange tilt in degrees, converted to radians wherever it is used; 0 leaves the cross
    /// sections and the raised flange edge unchanged.
    /// </summary>
    public static double FaceFlangeAngle { get; set; }
    public static double DefaultFaceFlangeAngle = 0;
    /// <summary>
    /// Height of the short vertical wall hung below the inner flange edge, applied as a move along
    /// -Y.
    /// </summary>
    public static double FaceFlangeInsideWallHeight = 0.4;

    /// <summary>
    /// Inward offset of the face curve and of the base curve that sets the width of the extrusion
    /// band.
    /// </summary>
    public static double ExtrusionThickness { get; set; }
    public static double DefaultExtrusionThickness = 2;
    public static double ExtrusionBulgeRadius = 16;

    /// <summary>
    /// Cached by CalculateSizeAdvice from the landmark X distance so other code can read the last
    /// measured mouth width.
    /// </summary>
    public static double CheilionDistance;
    public static double NasionPogonionDistance;

    /// <summary>
    /// Outward offset of the base curve forming the holder flange rim; the next field is the rim's
    /// rise along +Y.
    /// </summary>
    public static double HolderFlangeWidth = 4;
    public static double HolderFlangeThickness = 2;

    /// <summary>
    /// Rolling-ball radii used by CalculateCushion: the first for the face flange outer edge, the
    /// next for the outer offset edges, and the last for the holder flange edge found on the raised
    /// base curve.
    /// </summary>
    public static double FaceFlangeOutsideRadius = 1.5;
    public static double FaceFlangeInsideRadius = 0.5;
    public static double FaceFlangeExtrusionInsideRadius = 1;
    public static double HolderFlangeExtrusionRadius = 1;

    // Debug
    public static Curve? BaseCurve;
    /// <summary>
    /// Intermediate curves and meshes kept in static fields so later steps can read what earlier
    /// steps produced; several are also drawn on the debug layer when DebugMode is on.
    /// </summary>
    public static Curve? ProjectedBaseCurve;
    public static Curve? ProjectedBaseCurveRebuilt;
    public static Curve? ExtrusionWidthCurve;
    public static Curve? ProjectedExtrusionWidthCurve;
    public static Curve? FaceCurve;
    public static Curve? ProjectedFaceCurve;
    public static Curve? ProjectedFaceCurveRebuilt;
    public static Curve? FaceCurveOnOffset;
    public static Curve? FaceFlangeWidthCurve;
    public static Curve? ProjectedFaceFlangeWidthCurve;
    public static Curve? ProjectedFaceFlangeWidthCurveRebuilt;
    public static List<Curve>? FaceFlangeCrossSections;
    public static Curve? HalfOffsetInsideCrv;
    public static Curve? OffsetInsideCrv;
    public static Curve? OffsetOutsideCrv;
    public static Curve? FaceSrfOutsideCrv = null;
    public static Curve? FaceSrfInsideCrv = null;
    public static Mesh? ProcessedScanMesh;
    public static Mesh? OffsetMesh;
    public static Mesh? HalfOffsetMesh;

    // Cushion GUID
    public static Guid CushionGUID = Guid.Empty;

    /// <summary>
    /// When true, intermediate curves and Breps are also added to the debug layer for inspection.
    /// </summary>
    public static bool DebugMode = false;

    #endregion

    #region Calculations

    /// <summary>
    /// Scores each reference size by the summed absolute difference between the measured face size
    /// and its reference width and height, and stores the best index in AdviceSize.
    /// </summary>
    public static void CalculateSizeAdvice()
    {
        try
        {
            // Without reference data there is nothing to compare, so GoodSize is emptied and no
            // size is advised.
            if (RefCurves.RefCurveHeights == null || RefCurves.RefCurveWidths == null)
            {
                RhinoApp.WriteLine("RefCurves not loaded - cannot calculate size advice. Missing asset folder?");
                GoodSize = new List<Boolean>();
                return;
            }
            // Width is taken only along X and height only along Z because the face outline lives
            // in the ZX plane with Y as depth.
            double cheilionDistance = Math.Abs(Landmarks.CheilionLeft.X - Landmarks.CheilionRight.X);
            double nasionPogonionDistance = Math.Abs(Landmarks.Nasion.Z - Landmarks.Pogonion.Z);

            CheilionDistance = cheilionDistance;
            NasionPogonionDistance = nasionPogonionDistance;
            RhinoApp.WriteLine("CheilionDistance : " + cheilionDistance);
            RhinoApp.WriteLine("nasionPogonionDistance : " + nasionPogonionDistance);

            // Width compares the mouth width plus a flange on each side. Example: cheilions at X
            // -20 and 20 give 40, plus 2 x 8 = 56; nasion Z 30 and pogonion Z -40 give 70. With
            // widths [50, 60] and heights [65, 72] the scores are 6+5 = 11 and 4+2 = 6, so
            // AdviceSize is 1, printed as "Advice size : 2".
            List<double> sizeDeviations = new List<double>();
            for (int i = 0; i < RefCurves.RefCurveHeights.Count; i++)
            {
                sizeDeviations.Add(
                    Math.Abs(cheilionDistance + (2 * Cushion.FaceFlangeWidth) - RefCurves.RefCurveWidths[i])
                    + Math.Abs(nasionPogonionDistance - RefCurves.RefCurveHeights[i]));
            }

            // IndexOf returns the first minimum, so on a tie the smaller size wins; an empty
            // reference list makes Min throw, which the catch turns into an empty GoodSize.
            AdviceSize = sizeDeviations.IndexOf(sizeDeviations.Min());
            RhinoApp.WriteLine(string.Format("Advice size : {0}", AdviceSize + 1));

            // Every size is marked usable; the list only mirrors the number of reference sizes.
            List<bool> returnlist = new List<bool>();
            for (int i = 0; i < RefCurves.RefCurveHeights.Count; i++)
            {
                returnlist.Add(true);
            }
            GoodSize = returnlist;
        }
        catch (Exception e)
        {
            RhinoApp.WriteLine("CalculateSizeAdvice exception: " + e.Message);
            GoodSize = new List<Boolean>();
        }

    }

    /// <summary>
    /// Rebuilds the face curves for ChosenSize and stores them in FaceCurve, FaceFlangeWidthCurve,
    /// ProjectedFaceCurve and ProjectedFaceFlangeWidthCurve; callers test the two projected fields
    /// for null to know whether this succeeded.
    /// </summary>
    public static void GenerateFaceCurves2()
    {
        ClearCurveLayer();
        ClearCushionLayer();
        ProjectedFaceCurve = ProjectedFaceFlangeWidthCurve = null; // No curves of an earlier run are kept: their previews were just cleared
        RhinoApp.WriteLine("Searching for GUID : " + Scan.ProcessedScanGUID);
        // The scan is looked up by the id held in Scan.ProcessedScanGUID; a missing object gives
        // null and ends the run with the projected curves still null.
        ProcessedScanMesh = (Mesh)RhinoDoc.ActiveDoc.Objects.FindGeometry(Scan.ProcessedScanGUID);
        if (ProcessedScanMesh == null)
        {
            RhinoApp.WriteLine("Processed Scan Mesh not found.");
            return;
        }
        if (!ProcessedScanMesh.IsValid)
        {
            RhinoApp.WriteLine("Processed Scan Mesh is not valid.");
            return;
        }

        // Create Face Curve
        if (RefCurves.GetCurve(ChosenSize) == null)
        {
            RhinoApp.WriteLine("Reference curve not found for size : " + ChosenSize);
            return;
        }

        try
        {
            // The outline is built flat at Y = 0 and only then projected, so both curves keep the
            // landmark layout in the ZX plane.
            FaceCurve = GenerateFaceBaseCurve(RefCurves.GetCurve(ChosenSize));
            FaceFlangeWidthCurve = GenerateFaceFlangeInsideCurve(FaceCurve);
            // Project Face Curve

            ProjectedFaceCurve = ProjectCurve(FaceCurve, ProcessedScanMesh, Vector3d.YAxis);
            if (ProjectedFaceCurve == null)
            {
                RhinoApp.WriteLine("ProjectedFaceCurve is null");
                return;
            }
            // Putting the seam on the YZ crossing gives the projected curves a common start, which
            // the later sweeps and lofts rely on when pairing points.
            ProjectedFaceCurve = SeamOnYZ(ProjectedFaceCurve);
            // Previews go on the curve preview layer so ClearCurveLayer removes them at the start
            // of the next run.
            ObjectAttributes att = new ObjectAttributes { LayerIndex = ViewManager.Layers.CurvePreviewLayer(), Name = "ProjectedFaceCurve" };
            RhinoDoc.ActiveDoc.Objects.AddCurve(ProjectedFaceCurve, att);
            RhinoDoc.ActiveDoc.Views.Redraw();

            // Project Face Flange Width Curve

            ProjectedFaceFlangeWidthCurve = ProjectCurve(FaceFlangeWidthCurve, ProcessedScanMesh, Vector3d.YAxis);
            if (ProjectedFaceFlangeWidthCurve == null)
            {
                RhinoApp.WriteLine("Projected Face Flange Width Curve is null");
                return;
            }
            // Same seam placement as for the face curve so both projected curves start near the
            // same chin point.
            ProjectedFaceFlangeWidthCurve = SeamOnYZ(ProjectedFaceFlangeWidthCurve);
            ObjectAttributes att2 = new ObjectAttributes { LayerIndex = ViewManager.Layers.CurvePreviewLayer(), Name = "ProjectedFaceFlangeWidthCurve" };
            RhinoDoc.ActiveDoc.Objects.AddCurve(ProjectedFaceFlangeWidthCurve, att2);
            RhinoDoc.ActiveDoc.Views.Redraw();

        }
        catch (Exception e)
        {
            RhinoApp.WriteLine("Generating face curves failed : " + e.Message);
        }
    }

    /// <summary>
    /// Draws the outline as two open cubic halves, left and right, from just above the nasion
    /// through the shifted nasal ala and cheilion points to a chin point, then fillets them
    /// together near the nasion into one curve; null when landmarks are incomplete or the fillet
    /// fails.
    /// </summary>
    public static Curve GenerateFaceBaseCurve(Curve RefCurve)
    {

        // Create Face Base Curve to offset for Face Flange

        if (!Landmarks.LandmarksComplete())
        {
            RhinoApp.WriteLine("Landmarks not available.");
            return null;
        }

        // Every point is flattened to Y = 0; the nasion point is lifted 5 units in Z so the
        // outline clears the nose bridge.
        Point3d NasionZX = new Point3d(Landmarks.Nasion.X, 0, Landmarks.Nasion.Z + 5);
        Point3d NasalAlaLeftZX = new Point3d(Landmarks.NasalAlaLeft.X, 0, Landmarks.NasalAlaLeft.Z);
        Point3d NasalAlaRightZX = new Point3d(Landmarks.NasalAlaRight.X, 0, Landmarks.NasalAlaRight.Z);
        // The left cheilion moves +X and the right one -X by FaceFlangeWidth + 4, which is 12 with
        // the defaults.
        Point3d CheilionLeftZX = new Point3d(Landmarks.CheilionLeft.X + Cushion.FaceFlangeWidth + 4, 0, Landmarks.CheilionLeft.Z);
        Point3d CheilionRightZX = new Point3d(Landmarks.CheilionRight.X - Cushion.FaceFlangeWidth - 4, 0, Landmarks.CheilionRight.Z);
        Point3d PogonionZX = new Point3d(Landmarks.Pogonion.X, 0, Landmarks.Pogonion.Z);
        // LowestZ is the midpoint Z of the two cheilion points, and the chin point sits 80 percent
        // of the way from there to the pogonion. Example: cheilion Z -20 and -22 give -21;
        // pogonion Z -50 gives -21 + 0.8 x (-29) = -44.2.
        double LowestZ = ((CheilionRightZX.Z - CheilionLeftZX.Z) / 2) + CheilionLeftZX.Z;
        double AdjustedZ = LowestZ + (0.8 * (PogonionZX.Z - LowestZ));
        Point3d PogonionZX2 = new Point3d(Landmarks.Pogonion.X, 0, AdjustedZ);
        // The ala points move outward by FaceFlangeWidth in X and up by the same amount in Z,
        // mirrored for the right side.
        Point3d NasalAlaLeftZX2 = new Point3d(NasalAlaLeftZX.X + Cushion.FaceFlangeWidth, 0, NasalAlaLeftZX.Z + Cushion.FaceFlangeWidth);
        Point3d NasalAlaRightZX2 = new Point3d(NasalAlaRightZX.X - Cushion.FaceFlangeWidth, 0, NasalAlaRightZX.Z + Cushion.FaceFlangeWidth);

        // The start tangent points diagonally down and outward, the end tangent is along X so the
        // two halves reach the chin horizontally; the right half uses mirrored tangents.
        Curve FaceFlangeCurveL = Curve.CreateInterpolatedCurve(new List<Point3d> { NasionZX, NasalAlaLeftZX2, CheilionLeftZX, PogonionZX2 }, 3, CurveKnotStyle.Uniform, new Vector3d(1, 0, -1), new Vector3d(-4, 0, 0));
        Curve FaceFlangeCurveR = Curve.CreateInterpolatedCurve(new List<Point3d> { NasionZX, NasalAlaRightZX2, CheilionRightZX, PogonionZX2 }, 3, CurveKnotStyle.Uniform, new Vector3d(-1, 0, -1), new Vector3d(4, 0, 0));

        // Fillet of radius 10 picked near the points 3 units along each half from the nasion end,
        // with join and trim on, so a good result is one closed loop.
        Curve[] tempCrvs = Curve.CreateFilletCurves(FaceFlangeCurveL, FaceFlangeCurveL.PointAtLength(3), FaceFlangeCurveR, FaceFlangeCurveR.PointAtLength(3), 10, true, true, true, 0.1, 0.1);

        if (tempCrvs == null || tempCrvs.Length == 0)
        {
            RhinoApp.WriteLine("FilletFaceCurve not created.");
            return null;
        }
        else if (tempCrvs.Length > 1)
        {
            // Several segments still return the first one, so the outline may be incomplete in
            // that case.
            RhinoApp.WriteLine("Warning : FilletFaceCurve returned multiple segments");
            return tempCrvs[0];
        }
        else
        {
            return tempCrvs[0];
        }
    }

    /// <summary>
    /// Offsets the static FaceCurve by FaceFlangeWidth in the ZX plane, keeping the shorter of the
    /// two offsets, and logs how far the nasal ala points lie from it; the containment and distance
    /// checks only print and never alter the returned curve.
    /// </summary>
    public static Curve GenerateFaceFlangeInsideCurve(Curve FaceBaseCurve)
    {
        Point3d NasalAlaLeftZX = new Point3d(Landmarks.NasalAlaLeft.X, 0, Landmarks.NasalAlaLeft.Z);
        Point3d NasalAlaRightZX = new Point3d(Landmarks.NasalAlaRight.X, 0, Landmarks.NasalAlaRight.Z);

        // CreateOffsetCurve with Bigger false keeps the shorter offset, which for this closed
        // outline is the one on its inner side.
        Curve returnCurve = CreateOffsetCurve(FaceCurve, Plane.WorldZX, FaceFlangeWidth, false);

        if (returnCurve == null)
        {
            RhinoApp.WriteLine("Face base curve offset for Face Flange Surface failed.");
            return null;
        }

        // Test following points to see if curve is accurate. Outcome is "symbolic"
        returnCurve.ClosestPoint(NasalAlaLeftZX, out double t1);
        Point3d pt1 = returnCurve.PointAt(t1);
        double distance1 = NasalAlaLeftZX.DistanceTo(pt1);

        PointContainment nal1 = returnCurve.Contains(NasalAlaLeftZX, Plane.WorldZX, 0.1);
        if (nal1 == PointContainment.Outside)
        {
            RhinoApp.WriteLine("Nasal Ala Left is inside of FaceFlange Surface");
        }

        PointContainment nar1 = returnCurve.Contains(NasalAlaRightZX, Plane.WorldZX, 0.1);
        if (nar1 == PointContainment.Outside)
        {
            RhinoApp.WriteLine("Nasal Ala Right is inside of FaceFlange Surface");
        }

        returnCurve.ClosestPoint(NasalAlaRightZX, out double t2);
        Point3d pt2 = returnCurve.PointAt(t2);
        double distance2 = NasalAlaRightZX.DistanceTo(pt2);

        RhinoApp.WriteLine("Distance left : " + distance1);
        RhinoApp.WriteLine("Distance right : " + distance2);

        return returnCurve;
    }

    /// <summary>
    /// Sweeps the face flange between the projected face curve and projected width curve along two
    /// angled cross sections, then records its inner and outer edges in FaceSrfInsideCrv and
    /// FaceSrfOutsideCrv. It reads the static projected curves, and BaseCurve must be set for the
    /// direction and seam alignment.
    /// </summary>
    public static Brep GenerateFaceFlangeBrep(Curve FaceCurve, Curve FaceFlangeWidthCurve)
    {

        // Rebuilding both rails to 100 control points of degree 3 gives them matching structure
        // before the sweep.
        ProjectedFaceCurveRebuilt = ProjectedFaceCurve.Rebuild(100, 3, true);
        ProjectedFaceFlangeWidthCurveRebuilt = ProjectedFaceFlangeWidthCurve.Rebuild(100, 3, true);

        // Both rails take BaseCurve's direction and a seam near its start so the sweep pairs
        // matching points.
        ProjectedFaceCurveRebuilt = MatchDirectionAndStartPoint(ProjectedFaceCurveRebuilt);
        ProjectedFaceFlangeWidthCurveRebuilt = MatchDirectionAndStartPoint(ProjectedFaceFlangeWidthCurveRebuilt);

        // Only two sections are made, at the top and bottom YZ crossings, each tilted by
        // FaceFlangeAngle.
        FaceFlangeCrossSections = CreateAngledCrossSectionsOnYZ(ProjectedFaceCurveRebuilt, ProjectedFaceFlangeWidthCurveRebuilt, FaceFlangeAngle);

        Brep FaceFlange = Brep.CreateFromSweep(ProjectedFaceCurveRebuilt, ProjectedFaceFlangeWidthCurveRebuilt, FaceFlangeCrossSections, true, 0.1)[0];

        // Edges are keyed by length: index 1 becomes the inner rail and index 2 the outer one,
        // which assumes one edge is shorter than both rails; two edges of equal length would make
        // SortedList.Add throw.
        SortedList sortedList = new SortedList();

        // Face Preview rolled (quite skewed) on top of Face Model (mesh) caused one Curve to be non-horizontal
        if (FaceFlange.Edges.Count > 0)
        {
            foreach (var edge in FaceFlange.Edges)
            {
                sortedList.Add(edge.GetLength(), edge);
            }

            FaceSrfInsideCrv = (Curve)sortedList.GetByIndex(1);
            FaceSrfOutsideCrv = (Curve)sortedList.GetByIndex(2);
        }

        if (DebugMode)
        {
            ObjectAttributes att1 = new ObjectAttributes { LayerIndex = ViewManager.Layers.DebugLayer(), Name = "InsideCurve" };
            RhinoDoc.ActiveDoc.Objects.AddCurve(FaceSrfInsideCrv, att1);
            ObjectAttributes att2 = new ObjectAttributes { LayerIndex = ViewManager.Layers.DebugLayer(), Name = "OutsideCurve" };
            RhinoDoc.ActiveDoc.Objects.AddCurve(FaceSrfOutsideCrv, att2);

            ObjectAttributes att3 = new ObjectAttributes { LayerIndex = ViewManager.Layers.DebugLayer(), Name = "FaceFlangeBrep" };
            RhinoDoc.ActiveDoc.Objects.AddBrep(FaceFlange, att3);
            RhinoDoc.ActiveDoc.Views.Redraw();
        }
        return FaceFlange;
    }

    /// <summary>
    /// Hangs a vertical wall of height FaceFlangeInsideWallHeight below the flange's inner edge and
    /// records one of its edges as HalfOffsetInsideCrv; it needs FaceSrfInsideCrv from
    /// GenerateFaceFlangeBrep.
    /// </summary>
    public static Brep GenerateFaceFlangeStraightWallBrep()
    {

        // move inside Arc down
        Curve DuplicateInsideArc = FaceSrfInsideCrv.DuplicateCurve();
        DuplicateInsideArc.Translate(new Vector3d(0, -FaceFlangeInsideWallHeight, 0));

        // sweep to create vertical straigt wall
        Brep SweepinsideFaceFlangeArc = null;

        // Straight sections join the lowered copy and the original at their top and bottom YZ
        // crossings.
        List<Curve> CrossSections = CreateCrossSectionsOnYZ(DuplicateInsideArc, FaceSrfInsideCrv);

        try
        {
            // Indexing the sweep result throws when it is empty; the catch turns that into a null
            // return.
            SweepinsideFaceFlangeArc = Brep.CreateFromSweep(DuplicateInsideArc, FaceSrfInsideCrv, CrossSections, true, 0.1)[0];
        }
        catch (Exception e)
        {
            RhinoApp.WriteLine("Creating straight wall failed : " + e.Message);
            return null;
        }


        SortedList sortedList = new SortedList();

        if (SweepinsideFaceFlangeArc.Edges.Count > 0)
        {
            foreach (var edge in SweepinsideFaceFlangeArc.Edges)
            {
                // Edges are keyed by the Y of their bounding-box centre, and the entry at index 1
                // becomes HalfOffsetInsideCrv, the edge the chamfer sweep later connects to.
                sortedList.Add(edge.GetBoundingBox(false).Center.Y, edge);
            }

            HalfOffsetInsideCrv = (Curve)sortedList.GetByIndex(1);

        }
        if (DebugMode)
        {
            ObjectAttributes att = new ObjectAttributes { LayerIndex = ViewManager.Layers.DebugLayer(), Name = "HalfOffsetInsideCurve" };
            RhinoDoc.ActiveDoc.Objects.AddCurve(HalfOffsetInsideCrv, att);

            ObjectAttributes att3 = new ObjectAttributes { LayerIndex = ViewManager.Layers.DebugLayer(), Name = "FaceFlange StraightWall" };
            RhinoDoc.ActiveDoc.Objects.AddBrep(SweepinsideFaceFlangeArc, att3);
            RhinoDoc.ActiveDoc.Views.Redraw();
        }

        return SweepinsideFaceFlangeArc;

    }

    /// <summary>
    /// Offsets the first flange face by the flange thickness, trims it with two flat trimming
    /// curves projected along Y, and stores the inner and outer edges of the kept piece in
    /// OffsetInsideCrv and OffsetOutsideCrv.
    /// </summary>
    public static Brep GenerateFaceFlangeOffsetSurface(Brep FaceFlange)
    {
        Brep OffsetSrf = Brep.CreateFromOffsetFace(FaceFlange.Faces[0], -FaceFlangeThickness, 0.1, false, false);

        // The trimming curves are the width curve pushed outward by 1.5 x thickness (4.5 with the
        // default 3) and the face curve pulled inward by ExtrusionThickness (2 by default).
        Curve CopyOfFaceFlangeWidthCurve = CreateOffsetCurve(FaceFlangeWidthCurve, Plane.WorldZX, FaceFlangeThickness * 1.5, true);

        Curve CopyOfBaseCurve = CreateOffsetCurve(FaceCurve, Plane.WorldZX, ExtrusionThickness, false);

        CopyOfFaceFlangeWidthCurve = CopyOfFaceFlangeWidthCurve.Rebuild(100, 3, false);
        CopyOfBaseCurve = CopyOfBaseCurve.Rebuild(100, 3, false);


        // Matching direction and seam with BaseCurve keeps both trimming curves consistent with
        // the other rails.
        CopyOfFaceFlangeWidthCurve = MatchDirectionAndStartPoint(CopyOfFaceFlangeWidthCurve);
        CopyOfBaseCurve = MatchDirectionAndStartPoint(CopyOfBaseCurve);

        Brep[] pieces = OffsetSrf.Split(new List<GeometryBase> { CopyOfFaceFlangeWidthCurve, CopyOfBaseCurve }, Vector3d.YAxis, true, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
        // The piece at index 1 is the one kept; with fewer than two pieces the method returns
        // null.
        Brep OffsetSrfSplitted = pieces != null && pieces.Length > 1 ? pieces[1] : null;
        if (OffsetSrfSplitted == null)
        {
            RhinoApp.WriteLine("Offsetting FaceFlangeOffsetSurface failed.");
            return null;
        }

        SortedList sortedList = new SortedList();
        RhinoApp.WriteLine("Edges : " + OffsetSrfSplitted.Edges.Count);
        // Edges are joined into loops before sorting by length, so index 1 and index 2 are taken
        // as the inner and outer loops; equal lengths would make SortedList.Add throw.
        Curve[] CrvTest = Curve.JoinCurves(OffsetSrfSplitted.Edges, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
        if (CrvTest.Length > 0)
        {
            foreach (var crv in CrvTest)
            {
                sortedList.Add(crv.GetLength(), crv);
            }

            OffsetInsideCrv = (Curve)sortedList.GetByIndex(1);

            OffsetOutsideCrv = (Curve)sortedList.GetByIndex(2);
        }

        if (DebugMode)
        {
            ObjectAttributes att = new ObjectAttributes { LayerIndex = ViewManager.Layers.DebugLayer(), Name = "OffsetSrf" };
            RhinoDoc.ActiveDoc.Objects.AddBrep(OffsetSrfSplitted, att);
            RhinoDoc.ActiveDoc.Views.Redraw();
        }

        return OffsetSrfSplitted;

    }

    /// <summary>
    /// Sweeps a straight band from the offset surface's inner edge to the wall edge, closing the
    /// flange between its top and offset surfaces; null when either static edge curve is null.
    /// </summary>
    public static Brep GenerateFaceFlangeChamferBrep()
    {

        Brep OffsetStraightWall = null;
        if (OffsetInsideCrv != null && HalfOffsetInsideCrv != null)
        {
            List<Curve> CrossSections = CreateCrossSectionsOnYZ(OffsetInsideCrv, HalfOffsetInsideCrv);
            OffsetStraightWall = Brep.CreateFromSweep(OffsetInsideCrv, HalfOffsetInsideCrv, CrossSections, true, 0.1)[0];

            if (DebugMode)
            {
                ObjectAttributes att1 = new ObjectAttributes { LayerIndex = ViewManager.Layers.DebugLayer(), Name = "ChamferBrep" };
                RhinoDoc.ActiveDoc.Objects.AddBrep(OffsetStraightWall, att1);
                RhinoDoc.ActiveDoc.Views.Redraw();
            }
            return OffsetStraightWall;
        }
        else
        {
            return null;
        }
    }

    public static SubD OneBigSweep()
    {
        SubD returnSubD = null;



        return returnSubD;
    }

    /// <summary>
    /// Builds the Brep cushion: face flange pieces from the helpers above, holder flange rings from
    /// the base curve, two bulged bands joining them, then joins everything and tries edge fillets
    /// before adding the result to the cushion layer.
    /// </summary>
    public static void CalculateCushion()
    {
        ClearCushionLayer();
        ClearCurveLayer();

        // Generate Face Curves
        GenerateFaceCurves2();
        // Retreive Base curve from reference curves
        BaseCurve = RefCurves.GetCurve(ChosenSize);
        RhinoApp.WriteLine("Offsetting mesh and smoothing");

        if (ProcessedScanMesh == null)
        {
            RhinoApp.WriteLine("Processed Scan Mesh not found for Cushion Calculation.");
            return;
        }
        RhinoApp.WriteLine("Calculating Cushion");


        if (ProjectedFaceCurve == null || ProjectedFaceFlangeWidthCurve == null)
        {
            return;
        }
        // The helper ignores its arguments and reads the static projected curves, so the order of
        // the following calls matters: each one reads curves stored by the one before it.
        Brep FaceFlange = GenerateFaceFlangeBrep(ProjectedBaseCurve, ProjectedFaceFlangeWidthCurve);

        Brep FaceFlangeStraightWall = GenerateFaceFlangeStraightWallBrep();

        Brep FaceFlangeOffsetSurface = GenerateFaceFlangeOffsetSurface(FaceFlange);

        Brep FaceFlangeChamferBrep = GenerateFaceFlangeChamferBrep();

        // The holder rim lies between the base curve pushed outward by HolderFlangeWidth (4) and
        // pulled inward by ExtrusionThickness (2), both rebuilt and aligned to BaseCurve.
        Curve HolderFlangeOutsideCurve = CreateOffsetCurve(BaseCurve, Plane.WorldZX, HolderFlangeWidth, true);
        HolderFlangeOutsideCurve = HolderFlangeOutsideCurve.Rebuild(100, 3, false);
        HolderFlangeOutsideCurve = MatchDirectionAndStartPoint(HolderFlangeOutsideCurve);

        Curve ExtrusionWidthCurve = CreateOffsetCurve(BaseCurve, Plane.WorldZX, ExtrusionThickness, false);
        ExtrusionWidthCurve = ExtrusionWidthCurve.Rebuild(100, 3, false);
        ExtrusionWidthCurve = MatchDirectionAndStartPoint(ExtrusionWidthCurve);

        // Flat bottom ring of the holder flange, swept between the outer rim curve and the inner
        // extrusion curve.
        List<Curve> OutsideFlangeCrossSections = CreateCrossSectionsOnYZ(HolderFlangeOutsideCurve, ExtrusionWidthCurve);
        Brep HolderFlangeOutsideSurface = Brep.CreateFromSweep(HolderFlangeOutsideCurve, ExtrusionWidthCurve, OutsideFlangeCrossSections, true, 0.1)[0];


        // Copy of the outer rim curve raised by HolderFlangeThickness along +Y; the sweep below
        // forms the rim's vertical outer side.
        Curve DuplicateExtrusionWidthCurve = HolderFlangeOutsideCurve.DuplicateCurve();
        DuplicateExtrusionWidthCurve = DuplicateExtrusionWidthCurve.Rebuild(100, 3, false);
        DuplicateExtrusionWidthCurve.Translate(new Vector3d(0, HolderFlangeThickness, 0));
        List<Curve> HolderFlangeTopCrossSections = CreateCrossSectionsOnYZ(DuplicateExtrusionWidthCurve, HolderFlangeOutsideCurve);
        Brep HolderFlangeTopSurface = Brep.CreateFromSweep(DuplicateExtrusionWidthCurve, HolderFlangeOutsideCurve, HolderFlangeTopCrossSections, true, 0.1)[0];

        // The base curve raised by the same thickness gives the rim's top ring together with the
        // raised outer curve.
        Curve DuplicateBaseCurve = BaseCurve.DuplicateCurve();
        DuplicateBaseCurve = DuplicateBaseCurve.Rebuild(100, 3, false);
        DuplicateBaseCurve.Translate(new Vector3d(0, HolderFlangeThickness, 0));
        List<Curve> HolderFlangeMiddleCrossCrossSections = CreateCrossSectionsOnYZ(DuplicateExtrusionWidthCurve, DuplicateBaseCurve);
        Brep HolderFlangeMiddleSurface = Brep.CreateFromSweep(DuplicateExtrusionWidthCurve, DuplicateBaseCurve, HolderFlangeMiddleCrossCrossSections, true, 0.1)[0];


        // The inner extrusion curve raised by the thickness forms the rim's inner vertical side.
        Curve DuplicateBaseCurve2 = ExtrusionWidthCurve.DuplicateCurve();
        DuplicateBaseCurve2 = DuplicateBaseCurve2.Rebuild(100, 3, false);
        DuplicateBaseCurve2.Translate(new Vector3d(0, HolderFlangeThickness, 0));

        List<Curve> HolderFlangeMiddleCurveCrossCrossSections = CreateCrossSectionsOnYZ(ExtrusionWidthCurve, DuplicateBaseCurve2);
        Brep HolderFlangeMiddleCurveSurface = Brep.CreateFromSweep(ExtrusionWidthCurve, DuplicateBaseCurve2, HolderFlangeMiddleCurveCrossCrossSections, true, 0.1)[0];

        // Create connecting surfaces

        List<Curve> faceExtrusionCrossSections = CreateCrossSectionBulgeOnYZ(DuplicateBaseCurve, FaceSrfOutsideCrv, 1);
        // Bulged band from the raised base curve up to the face flange's outer edge, its midpoints
        // pushed 1 unit sideways.
        Brep ExtrusionSurfaceFaceToBase = Brep.CreateFromSweep(DuplicateBaseCurve, FaceSrfOutsideCrv, faceExtrusionCrossSections, true, 0.1)[0];

        // A reversed copy is used as the rail so the stored OffsetOutsideCrv keeps its direction
        // for the edge search below.
        Curve ReversedOffsetOutsideCrv = OffsetOutsideCrv.DuplicateCurve();
        ReversedOffsetOutsideCrv.Reverse();

        // Bulged band from the raised inner extrusion curve to the offset surface's outer edge,
        // with a 0.8 midpoint push.
        List<Curve> outsideExtrusionCrossSections = CreateCrossSectionBulgeOnYZ(DuplicateBaseCurve2, ReversedOffsetOutsideCrv, 0.8);
        Brep ExtrusionSurfaceOutsideToBaseDirect = Brep.CreateFromSweep(DuplicateBaseCurve2, ReversedOffsetOutsideCrv, outsideExtrusionCrossSections, true, 0.1)[0];

        // Ten pieces are joined with tolerance 0.1; only a single resulting Brep lets the build go
        // on.
        Brep[] joinedCushion = Brep.JoinBreps(new List<Brep> { FaceFlange, FaceFlangeStraightWall, FaceFlangeOffsetSurface, FaceFlangeChamferBrep, HolderFlangeMiddleCurveSurface, HolderFlangeOutsideSurface, HolderFlangeTopSurface, HolderFlangeMiddleSurface, ExtrusionSurfaceFaceToBase, ExtrusionSurfaceOutsideToBaseDirect }, 0.1);

        // Cushion layer, turquoise object material and the Rendered display mode; the fixed name
        // lets ReadCushionIDFromFile find the object again.
        ObjectAttributes JoinedCushionAtt = new ObjectAttributes
        {
            LayerIndex = ViewManager.Layers.CushionLayer(),
            ObjectColor = ViewManager.Colors.Turqoise,
            MaterialIndex = ViewManager.Materials.TurqoiseSemiTrans(),
            Name = Settings.Names.CushionObjectName
        };
        JoinedCushionAtt.SetDisplayModeOverride(DisplayModeDescription.FindByName("Rendered"));
        JoinedCushionAtt.MaterialSource = ObjectMaterialSource.MaterialFromObject;

        if (joinedCushion == null || joinedCushion.Length != 1)
        {
            RhinoApp.WriteLine("Joining Cushion Breps failed.");
            return;
        }
        else if (joinedCushion.Length == 1)
        {
        }
        else
        {
            RhinoApp.WriteLine("Joining Cushion Breps failed.");
            return;
        }
        Brep cushionBlob = joinedCushion[0];


        // Edge curves are matched back to cushionBlob.Edges by position, which relies on
        // DuplicateEdgeCurves listing them in edge order.
        List<Curve> edges = cushionBlob.DuplicateEdgeCurves().ToList();

        // -1 marks an edge not found; h1 is the face flange outer edge, hh the holder edge on the
        // raised base curve, and listOfOutsideEdges collects edges on the offset surface's outer
        // edge.
        int h1 = -1;
        int h2 = -1;
        List<int> listOfOutsideEdges = new List<int>();

        int hh = -1;

        List<Curve> sufficientEdges = new List<Curve>();
        List<int> indexForSufficientEdges = new List<int>();
        int j = 0;

        foreach (var curve in edges)
        {
            // Edges spanning no more than 0.1 in X, such as seam edges lying in the YZ plane, are
            // dropped.
            if (curve.GetBoundingBox(true).Diagonal.X > 0.1)
            {
                sufficientEdges.Add(curve);
                indexForSufficientEdges.Add(j);
            }
            j++;
        }

        List<Curve> sufficientEdgesFinal = new List<Curve>();
        List<int> indexForSufficientEdgesFinal = new List<int>();
        int k = 0;

        foreach (var curve in sufficientEdges)
        {
            // Edges that are flat in Y are only checked against the raised base curve; a start
            // point within 0.1 of it marks the holder edge hh.
            if (curve.GetBoundingBox(true).Diagonal.Y > 0.1)
            {
                sufficientEdgesFinal.Add(curve);
                indexForSufficientEdgesFinal.Add(indexForSufficientEdges[k]);
            }
            else
            {
                Point3d pt = curve.PointAtStart;
                DuplicateBaseCurve.ClosestPoint(pt, out double temp_t);
                if (curve.PointAtStart.DistanceTo(DuplicateBaseCurve.PointAt(temp_t)) < 0.1)
                {
                    hh = indexForSufficientEdges[k];
                }
            }
            k++;
        }

        // Remaining edges are matched by their start point: within 0.1 of FaceSrfOutsideCrv gives
        // h1, within 0.1 of OffsetOutsideCrv adds to the outside edge list.
        for (int l = 0; l < indexForSufficientEdgesFinal.Count; l++)
        {
            BrepEdge edge = cushionBlob.Edges[indexForSufficientEdgesFinal[l]];
            Point3d pt = edge.PointAtStart;
            FaceSrfOutsideCrv.ClosestPoint(pt, out double temp_t);
            Point3d p1 = FaceSrfOutsideCrv.PointAt(temp_t);
            OffsetOutsideCrv.ClosestPoint(pt, out double temp_t2);
            Point3d p2 = OffsetOutsideCrv.PointAt(temp_t2);
            if (pt.DistanceTo(p1) < 0.1)
            {
                h1 = indexForSufficientEdgesFinal[l];
            }
            if (pt.DistanceTo(p2) < 0.1)
            {
                h2 = indexForSufficientEdgesFinal[l];
                listOfOutsideEdges.Add(indexForSufficientEdgesFinal[l]);
            }
        }

        // Index and radius lists run in parallel. Example: with two outside edges found, indices
        // [h1, e1, e2, hh] pair with radii [1.5, 1, 1, 1]; the same list is passed as start and
        // end radius, so each blend is constant.
        List<int> FilletIndex = new List<int>();
        List<double> FilletRadi = new List<double>();


        FilletIndex.Add(h1);
        FilletIndex.AddRange(listOfOutsideEdges);
        FilletIndex.Add(hh);

        FilletRadi.Add(FaceFlangeOutsideRadius);
        foreach (int i in listOfOutsideEdges)
        {
            FilletRadi.Add(FaceFlangeExtrusionInsideRadius);
        }
        FilletRadi.Add(HolderFlangeExtrusionRadius);


        // Blend type is Chamfer with rolling-ball rails, tolerance 0.1; one resulting Brep counts
        // as success.
        Brep[] filletcushion = Brep.CreateFilletEdges(cushionBlob, FilletIndex, FilletRadi, FilletRadi, BlendType.Chamfer, RailType.RollingBall, 0.1);
        // Fallback that blends only the face flange outer edge and the holder edge.
        Brep[] filletcushion2 = Brep.CreateFilletEdges(cushionBlob, new List<int> { h1, hh }, new List<double> { FaceFlangeOutsideRadius, HolderFlangeExtrusionRadius }, new List<double> { FaceFlangeOutsideRadius, HolderFlangeExtrusionRadius }, BlendType.Chamfer, RailType.RollingBall, 0.1);

        bool successFull = false;
        bool successFall = false;
        if (filletcushion != null && filletcushion.Length == 1)
        {
            successFull = true;
        }

        if (filletcushion2 != null && filletcushion2.Length == 1)
        {
            successFall = true;
        }


        // Both attempts failing adds the unblended Brep; only the fallback succeeding adds that
        // one; otherwise the full blend is added. Each degraded case shows a warning with its
        // code.
        if (!successFull && !successFall)
        {
            string message = "Fillet failed, model is added without fillets (Error code 301)";
            string title = "Warning!";

            MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Warning);

            CushionGUID = RhinoDoc.ActiveDoc.Objects.Add(cushionBlob, JoinedCushionAtt);
        }
        else if (!successFull && successFall)
        {
            string message = "Fillet failed, model is added without inner fillets (Error code 302)";
            string title = "Warning!";

            MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Warning);

            CushionGUID = RhinoDoc.ActiveDoc.Objects.Add(filletcushion2[0], JoinedCushionAtt);
        }
        else
        {
            try
            {
                CushionGUID = RhinoDoc.ActiveDoc.Objects.Add(filletcushion[0], JoinedCushionAtt);
            }
            catch
            {
            }
        }

        // Objects.Add returns Guid.Empty when adding fails, and the swallowed exception above
        // leaves the id unchanged, so this adds the unblended Brep in either case.
        if (CushionGUID == Guid.Empty)
        {
            string message = "Fillet failed, model is added without fillets (Error code 303)";
            string title = "Warning!";

            MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            CushionGUID = RhinoDoc.ActiveDoc.Objects.Add(cushionBlob, JoinedCushionAtt);
        }

        RhinoDoc.ActiveDoc.Views.Redraw();

    }

    /// <summary>
    /// Builds the cushion as SubD by lofting between aligned curve pairs: the face band, a trimmed
    /// flange band and its offset, a lowered ground strip, holder rings and a start piece, then
    /// joins the face pieces with the start piece.
    /// </summary>
    public static void CalculateSubDCushion()
    {
        ClearCushionLayer();
        ClearCurveLayer();

        // Generate Face Curves
        GenerateFaceCurves2();
        // Retreive Base curve from reference curves
        BaseCurve = RefCurves.GetCurve(ChosenSize);


        RhinoApp.WriteLine("Calculating SubD Cushion");
        if (ProjectedFaceCurve == null || ProjectedFaceFlangeWidthCurve == null)
        {
            return;
        }

        // Create SubD Face
        NurbsCurve faceCurveNurbs = ProjectedFaceCurve.ToNurbsCurve().Rebuild(100, 3, true);
        // Each loft pair is first given the same direction and a seam near the other curve's
        // start, so corresponding points are lofted together.
        NurbsCurve faceFlangeWidthCurveNurbs = ProjectedFaceFlangeWidthCurve.ToNurbsCurve().Rebuild(100, 3, true);

        if (!Curve.DoDirectionsMatch(faceCurveNurbs, faceFlangeWidthCurveNurbs))
        {
            faceFlangeWidthCurveNurbs.Reverse();
        }

        faceCurveNurbs.ClosestPoint(faceFlangeWidthCurveNurbs.PointAtStart, out double closestPointParam);
        faceCurveNurbs.ChangeClosedCurveSeam(closestPointParam);


        List<NurbsCurve> edgeCurvesFace = new List<NurbsCurve> { faceCurveNurbs, faceFlangeWidthCurveNurbs };


        // The last loft argument is the number of divisions between the two curves (4 here).
        SubD faceSubD = SubD.CreateFromLoft(edgeCurvesFace, false, false, false, 4);
        // Same trimming offsets as the Brep path: the face curve pulled in by ExtrusionThickness
        // and the width curve pushed out by 1.5 x thickness, both projected along Y onto the face
        // SubD as a Brep.
        Curve extrudeCurve = CreateOffsetCurve(FaceCurve, Plane.WorldZX, ExtrusionThickness, false);

        Curve projectedExtrudedCurve = Curve.ProjectToBrep(extrudeCurve, faceSubD.ToBrep(), Vector3d.YAxis, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)[0];

        Curve secondProjectedFaceFlangeCurve = CreateOffsetCurve(FaceFlangeWidthCurve, Plane.WorldZX, FaceFlangeThickness * 1.5, true);

        Curve projectedSecondProjectedFaceFlange = Curve.ProjectToBrep(secondProjectedFaceFlangeCurve, faceSubD.ToBrep(), Vector3d.YAxis, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)[0];


        NurbsCurve extrusionCurveNurbs = projectedExtrudedCurve.ToNurbsCurve().Rebuild(100, 3, true);
        NurbsCurve faceFlangeWidthCurveNurbs2 = projectedSecondProjectedFaceFlange.ToNurbsCurve().Rebuild(100, 3, true);



        if (!Curve.DoDirectionsMatch(extrusionCurveNurbs, faceFlangeWidthCurveNurbs2))
        {
            faceFlangeWidthCurveNurbs2.Reverse();
        }

        extrusionCurveNurbs.ClosestPoint(faceFlangeWidthCurveNurbs2.PointAtStart, out double closestPointParam2);
        extrusionCurveNurbs.ChangeClosedCurveSeam(closestPointParam2);

        List<NurbsCurve> edgeCurvesFace2 = new List<NurbsCurve> { extrusionCurveNurbs, faceFlangeWidthCurveNurbs2 };
        SubD faceSubD2 = SubD.CreateFromLoft(edgeCurvesFace2, false, false, false, 6);


        // The second face band is offset by FaceFlangeThickness to form the flange underside.
        SubD faceFlangeOffset = faceSubD2.Offset(FaceFlangeThickness, false);

        // With the first flag set only boundary edges are duplicated; joining them gives loops, of
        // which the first is used as the hole curve.
        Curve[] faceFlangeHoleCurvesArray = faceFlangeOffset.DuplicateEdgeCurves(true, false, false, false, true, true);

        Curve[] faceFlangeHoleCurvesArrayJoin = Curve.JoinCurves(faceFlangeHoleCurvesArray, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
        Curve faceFlangeHoleCurve = faceFlangeHoleCurvesArrayJoin[0];

        // The face SubD's boundary loops are joined the same way; the second loop feeds the holder
        // flange below.
        Curve[] edgeArray = faceSubD.DuplicateEdgeCurves(true, false, false, false, true, true);
        Curve[] edgeArrayJoin = Curve.JoinCurves(edgeArray, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);



        // Create Holder Flange

        NurbsCurve outerHolderFlangeCurve = edgeArrayJoin[1].ToNurbsCurve().Rebuild(100, 3, true);

        // Move down (on Y axis) by the inside wall height
        NurbsCurve outerOuterHolderFlangeCurve = outerHolderFlangeCurve.DuplicateCurve().ToNurbsCurve().Rebuild(100, 3, true);
        // The copy is lowered by the inside wall height so the strip below forms a short ground
        // wall.
        outerOuterHolderFlangeCurve.Translate(new Vector3d(0, -FaceFlangeInsideWallHeight, 0));


        // Create Outside Ground pattern
        List<NurbsCurve> edgeCurvesHolderOutsideGround = new List<NurbsCurve> { outerOuterHolderFlangeCurve, outerHolderFlangeCurve };
        SubD HolderOutsideGround = SubD.CreateFromLoft(edgeCurvesHolderOutsideGround, false, false, false, 1);


        // Control-net meshes give polylines whose naked edges can be compared point by point.
        Mesh outerHolderMesh = Mesh.CreateFromSubDControlNet(HolderOutsideGround);

        Mesh FacemeshCushionBlob = Mesh.CreateFromSubDControlNet(faceFlangeOffset);

        Polyline[] nakedEdges = outerHolderMesh.GetNakedEdges();
        Polyline[] nakedEdges2 = FacemeshCushionBlob.GetNakedEdges();

        SortedList sortedList = new SortedList();

        // The ground strip's boundary with the lowest centre Y is plA; the offset flange's
        // shortest boundary is facePolyline. Equal keys would make SortedList.Add throw.
        foreach (var pl in nakedEdges)
        {
            var bb = pl.BoundingBox;
            sortedList.Add(bb.Center.Y, pl);
        }

        Polyline plA = (Polyline)sortedList.GetByIndex(0);

        SortedList sortedList2 = new SortedList();


        foreach (var pl in nakedEdges2)
        {
            double length = pl.Length;
            sortedList2.Add(length, pl);
        }

        Polyline facePolyline = (Polyline)sortedList2.GetByIndex(0);

        // facePolyline is rotated to start at its point nearest plA's start. Example: 101 points
        // with the last repeating the first and closestIndex 30 gives points 30..99, then 0..29,
        // then point 30 again, 101 in all.
        int closestIndex = facePolyline.ClosestIndex(plA.First);
        Polyline plAreordered = new Polyline();
        foreach (int i in Enumerable.Range(closestIndex, facePolyline.Count - closestIndex - 1))
        {
            plAreordered.Add(facePolyline[i]);
        }
        foreach (int i in Enumerable.Range(0, closestIndex))
        {
            plAreordered.Add(facePolyline[i]);
        }
        plAreordered.Add(plAreordered[0]);


        Curve nurbsA = plAreordered.ToNurbsCurve();
        Curve nurbsB = plA.ToNurbsCurve();

        // Directions are compared as curves and the reordered polyline is reversed when they
        // differ.
        if (!Curve.DoDirectionsMatch(nurbsA, nurbsB))
        {
            plAreordered.Reverse();
        }


        // Same quad strip as MeshFromTwoPolylines: quad i joins plA[i], plA[i+1] and the matching
        // two points of the reordered polyline, which must have at least as many points as plA.
        Mesh combinedMesh = new Mesh();
        combinedMesh.Vertices.AddVertices(plA);
        combinedMesh.Vertices.AddVertices(plAreordered);
        List<int> indexA = Enumerable.Range(0, plA.Count).ToList();
        List<int> indexA2 = Enumerable.Range(1, plA.Count).ToList();
        List<int> indexB = Enumerable.Range(plA.Count, plA.Count).ToList();
        List<int> indexB2 = Enumerable.Range(plA.Count + 1, plA.Count - 1).ToList();

        for (int i = 0; i < plA.Count - 1; i++)
        {
            int idxA1 = indexA[i];
            int idxA2 = indexA2[i];
            int idxB1 = indexB[i];
            int idxB2 = indexB2[i];

            combinedMesh.Faces.AddFace(idxA1, idxA2, idxB2, idxB1);
        }

        combinedMesh.FaceNormals.ComputeFaceNormals();
        combinedMesh.Normals.ComputeNormals();
        combinedMesh.Compact();

        SubD combinedSubD = SubD.CreateFromMesh(combinedMesh);


        // Holder rim curves as NURBS, rebuilt to 100 points, with the outer curve's direction and
        // seam aligned to the inner extrusion curve before lofting.
        NurbsCurve HolderFlangeOutsideCurve = CreateOffsetCurve(BaseCurve, Plane.WorldZX, HolderFlangeWidth, true).ToNurbsCurve().Rebuild(100, 3, false);

        NurbsCurve ExtrusionWidthCurve = CreateOffsetCurve(BaseCurve, Plane.WorldZX, ExtrusionThickness, false).ToNurbsCurve().Rebuild(100, 3, false);

        if (!Curve.DoDirectionsMatch(HolderFlangeOutsideCurve, ExtrusionWidthCurve))
        {
            HolderFlangeOutsideCurve.Reverse();
        }

        HolderFlangeOutsideCurve.ClosestPoint(ExtrusionWidthCurve.PointAtStart, out double closestPointParam3);
        HolderFlangeOutsideCurve.ChangeClosedCurveSeam(closestPointParam3);


        List<NurbsCurve> edgeCurvesHolder = new List<NurbsCurve> { HolderFlangeOutsideCurve, ExtrusionWidthCurve };
        SubD HolderOutsideSubD = SubD.CreateFromLoft(edgeCurvesHolder, false, false, false, 2);


        // Outer rim curve raised by HolderFlangeThickness; the lofts below form the outer side,
        // top ring and inner side.
        NurbsCurve DuplicateExtrusionWidthCurve = HolderFlangeOutsideCurve.DuplicateCurve().ToNurbsCurve().Rebuild(100, 3, false);
        DuplicateExtrusionWidthCurve.Translate(new Vector3d(0, HolderFlangeThickness, 0));

        List<NurbsCurve> edgeCurvesHolderTop = new List<NurbsCurve> { HolderFlangeOutsideCurve, DuplicateExtrusionWidthCurve };
        SubD HolderOutsideSubD2 = SubD.CreateFromLoft(edgeCurvesHolderTop, false, false, false, 1);


        // Raised base curve aligned to the raised outer curve for the top ring loft.
        NurbsCurve DuplicateBaseCurve = BaseCurve.DuplicateCurve().ToNurbsCurve().Rebuild(100, 3, false);
        DuplicateBaseCurve.Translate(new Vector3d(0, HolderFlangeThickness, 0));

        if (!Curve.DoDirectionsMatch(DuplicateBaseCurve, DuplicateExtrusionWidthCurve))
        {
            DuplicateBaseCurve.Reverse();
        }

        DuplicateBaseCurve.ClosestPoint(DuplicateExtrusionWidthCurve.PointAtStart, out double closestPointParam5);
        DuplicateBaseCurve.ChangeClosedCurveSeam(closestPointParam5);
        List<NurbsCurve> edgeCurvesHolder3 = new List<NurbsCurve> { DuplicateExtrusionWidthCurve, DuplicateBaseCurve };
        SubD HolderOutsideSubD3 = SubD.CreateFromLoft(edgeCurvesHolder3, false, false, false, 2);



        // Raised inner extrusion curve aligned to the unraised one for the inner side loft.
        NurbsCurve DuplicateBaseCurve2 = ExtrusionWidthCurve.DuplicateCurve().ToNurbsCurve().Rebuild(100, 3, false);
        DuplicateBaseCurve2.Translate(new Vector3d(0, HolderFlangeThickness, 0));

        if (!Curve.DoDirectionsMatch(DuplicateBaseCurve2, ExtrusionWidthCurve))
        {
            DuplicateBaseCurve2.Reverse();
        }

        DuplicateBaseCurve2.ClosestPoint(ExtrusionWidthCurve.PointAtStart, out double closestPointParam6);
        DuplicateBaseCurve2.ChangeClosedCurveSeam(closestPointParam6);

        List<NurbsCurve> edgeCurvesHolder2 = new List<NurbsCurve> { ExtrusionWidthCurve, DuplicateBaseCurve2 };
        SubD HolderOutsideSubD4 = SubD.CreateFromLoft(edgeCurvesHolder2, false, false, false, 2);


        // Create connecting surface inside

        if (!Curve.DoDirectionsMatch(DuplicateBaseCurve, faceCurveNurbs))
        {
            DuplicateBaseCurve.Reverse();
        }

        DuplicateBaseCurve.ClosestPoint(faceCurveNurbs.PointAtStart, out double closestPointParam7);
        DuplicateBaseCurve.ChangeClosedCurveSeam(closestPointParam7);

        List<Curve> outsideExtrusionCrossSections = CreateCrossSectionBulgeOnYZ(DuplicateBaseCurve, faceCurveNurbs, 1);
        List<NurbsCurve> edgeCurvesForSweep = new List<NurbsCurve>();
        foreach (Curve c in outsideExtrusionCrossSections)
        {
            edgeCurvesForSweep.Add(c.ToNurbsCurve());
        }

        SubD OuterExtrusionPart = SubD.CreateFromSweep(DuplicateBaseCurve, faceCurveNurbs, edgeCurvesForSweep, false, false);
        // Holder Flange

        if (!Curve.DoDirectionsMatch(DuplicateBaseCurve2, faceFlangeHoleCurve))
        {
            DuplicateBaseCurve2.Reverse();
        }

        DuplicateBaseCurve2.ClosestPoint(faceFlangeHoleCurve.PointAtStart, out double closestPointParam8);
        DuplicateBaseCurve2.ChangeClosedCurveSeam(closestPointParam8);

        List<Curve> holderFlangeTopHolder = CreateCrossSectionsOnYZ(DuplicateBaseCurve2, faceFlangeHoleCurve);

        List<NurbsCurve> nurbsHolderFlangeTopHolder = new List<NurbsCurve>();
        foreach (Curve c in holderFlangeTopHolder)
        {
            nurbsHolderFlangeTopHolder.Add(NurbsCurve.CreateSubDFriendly(c));
            if (DebugMode)
            {
                RhinoDoc.ActiveDoc.Objects.AddCurve(c.ToNurbsCurve());
            }
        }

        if (DebugMode)
        {
            RhinoDoc.ActiveDoc.Objects.AddCurve(DuplicateBaseCurve2);
            RhinoDoc.ActiveDoc.Objects.AddCurve(faceFlangeHoleCurve);
        }


        // Create Extrusion Outside
        SubD holderExtrusionOutsideStartPiece = SubD.CreateFromLoft(new List<NurbsCurve>{DuplicateBaseCurve2, faceFlangeHoleCurve.ToNurbsCurve().Rebuild(100,1,false)}, false, false, false, 3);
        // A null loft is only reported; the join below still receives it.
        if (holderExtrusionOutsideStartPiece == null)
        {
            RhinoApp.WriteLine("ExtrusionInsideSurface is null");
        }


        // The third argument makes joined edges creases, true for the face and holder groups and
        // false for the last join.
        SubD[] FaceSubDs = SubD.JoinSubDs(new List<SubD> { faceSubD, faceSubD2, faceFlangeOffset, HolderOutsideGround, combinedSubD }, 0.1, true);
        SubD[] HolderSubDs = SubD.JoinSubDs(new List<SubD> { HolderOutsideSubD, HolderOutsideSubD2, HolderOutsideSubD3, HolderOutsideSubD4 }, 0.1, true);

        SubD[] TotalSubD = SubD.JoinSubDs(new List<SubD> { FaceSubDs[0], holderExtrusionOutsideStartPiece }, 0.1, false);
        // Report progress

        if (FaceSubDs != null)
        {
            RhinoApp.WriteLine("FaceSubD parts joined : " + FaceSubDs.Length);
        }
        if (HolderSubDs != null)
        {
            RhinoApp.WriteLine("HolderSubD parts joined : " + HolderSubDs.Length);
        }

        if (TotalSubD != null)
        {
            // Added with default attributes, so CushionGUID and the cushion layer are not updated
            // by this variant.
            RhinoDoc.ActiveDoc.Objects.AddSubD(TotalSubD[0]);
        }

        RhinoDoc.ActiveDoc.Views.Redraw();


    }

    /// <summary>
    /// Builds the cushion as SubD from quad strip meshes: each pair of boundary curves is resampled
    /// to 100 points and joined by MeshFromTwoPolylines, then the face, flange, holder and bulge
    /// pieces are joined and added to the cushion layer with CushionGUID set.
    /// </summary>
    public static void CalculateSubDCushion2()
    {
        ClearCushionLayer();
        ClearCurveLayer();

        // Generate Face Curves
        GenerateFaceCurves2();
        // Retreive Base curve from reference curves
        BaseCurve = RefCurves.GetCurve(ChosenSize);


        RhinoApp.WriteLine("Calculating SubD Cushion");
        if (ProjectedFaceCurve == null || ProjectedFaceFlangeWidthCurve == null)
        {
            return;
        }



        // Divide Projected Face Curve and FaceFlangeWidthCurve into 100 points and connect them into Polylines
        ProjectedFaceCurve.DivideByCount(99, true, out Point3d[] divisionPointsA);
        ProjectedFaceFlangeWidthCurve.DivideByCount(99, true, out Point3d[] divisionPointsB);
        // A closed curve divided into 99 segments yields 99 points; adding the first point again
        // closes each polyline at 100 points, giving 99 quads per strip.
        List<Point3d> divisionPointsA2 = divisionPointsA.ToList();
        divisionPointsA2.Add(divisionPointsA[0]);
        List<Point3d> divisionPointsB2 = divisionPointsB.ToList();
        divisionPointsB2.Add(divisionPointsB[0]);

        // Move the flange width curve upwards with the angle 
        double movementLength = Math.Tan(FaceFlangeAngle * Math.PI / 180) * FaceFlangeWidth;
        // The inner edge rises by tan(angle) x flange width along Y. Example: 10 degrees and width
        // 8 give 0.176 x 8, about 1.41; an angle of 0 leaves the points in place.
        for (int i = 0; i < divisionPointsB2.Count; i++)
        {
            Point3d temppt = divisionPointsB2[i];
            temppt.Y += movementLength;
            divisionPointsB2[i] = temppt;
        }

        // Create Meshes from polylines
        Polyline plA = new Polyline(divisionPointsA2);
        Polyline plB = new Polyline(divisionPointsB2);
        // The second polyline is reversed when directions differ so that point i of one faces
        // point i of the other.
        if (!Curve.DoDirectionsMatch(plA.ToNurbsCurve(), plB.ToNurbsCurve()))
        {
            plB.Reverse();
        }
        Mesh FaceMesh = MeshFromTwoPolylines(plA, plB);
        // The face strip is turned into a Brep only to serve as the projection target below.
        Brep FaceBrep = SubD.CreateFromMesh(FaceMesh).ToBrep();

        // Offset the face flange width curve and the face curve in the ZX plane.
        // Then project the curves upwards on the FaceBrep in order to retrieve inner and outer curves of the FaceFlangeOffsetSurface.
        Curve OffsetFlangeWidthCurve = CreateOffsetCurve(FaceFlangeWidthCurve, Plane.WorldZX, FaceFlangeThickness, true);
        // Unlike the Brep path, the width curve is pushed out by FaceFlangeThickness alone, not
        // 1.5 times it.
        Curve OffsetExtrusionWidthCurve = CreateOffsetCurve(FaceCurve, Plane.WorldZX, ExtrusionThickness, false);

        Curve ProjOffsetInsideCrv = Curve.ProjectToBrep(OffsetFlangeWidthCurve, FaceBrep, Vector3d.YAxis, 0.1)[0];
        Curve ProjOffsetOutsideCrv = Curve.ProjectToBrep(OffsetExtrusionWidthCurve, FaceBrep, Vector3d.YAxis, 0.1)[0];

        if (ProjOffsetInsideCrv == null)
        {
            RhinoApp.WriteLine("OffsetInsideCrv == null");
            return;
        }
        if (ProjOffsetOutsideCrv == null)
        {
            RhinoApp.WriteLine("OffsetOutsideCrv == null");
            return;
        }

        // Seams on the YZ crossing give both projected offsets the same start as the face curves.
        ProjOffsetInsideCrv = SeamOnYZ(ProjOffsetInsideCrv);
        ProjOffsetOutsideCrv = SeamOnYZ(ProjOffsetOutsideCrv);

        // Divide the inner and outer projected offsets into 100 points to match the vertex count of the face mesh.
        // Then create the output Quad Mesh and offset it down with the thickness of the FaceFlange.
        // Sort the naked edges by length to always get the same inner and outer edge.
        ProjOffsetOutsideCrv.DivideByCount(99, true, out Point3d[] divisionPointsC);
        ProjOffsetInsideCrv.DivideByCount(99, true, out Point3d[] divisionPointsD);
        List<Point3d> divisionPointsC2 = divisionPointsC.ToList();
        divisionPointsC2.Add(divisionPointsC2[0]);
        List<Point3d> divisionPointsD2 = divisionPointsD.ToList();
        divisionPointsD2.Add(divisionPointsD2[0]);

        Polyline plC = new Polyline(divisionPointsC2);
        Polyline plD = new Polyline(divisionPointsD2);
        if (!Curve.DoDirectionsMatch(plC.ToNurbsCurve(), plD.ToNurbsCurve()))
        {
            plD.Reverse();
        }

        // MeshFromTwoPolylines returns null when point counts differ, which ends the build.
        Mesh FaceFlangeOffset = MeshFromTwoPolylines(plC, plD);
        if (FaceFlangeOffset == null)
        {
            RhinoApp.WriteLine("OffsetFlange failed");
            return;
        }
        // The strip is offset by the flange thickness along -Y; of its two boundary loops, the
        // shorter is taken as inside and the longer as outside.
        Mesh FullFaceFlangeOffset = FaceFlangeOffset.Offset(FaceFlangeThickness, false, -Vector3d.YAxis);
        Polyline[] FullFaceFlangeEdges = FullFaceFlangeOffset.GetNakedEdges();
        var FFFSortedList = new SortedList();
        foreach (Polyline pl in FullFaceFlangeEdges)
        {
            FFFSortedList.Add(pl.Length, pl);
        }
        Polyline FFFSortedPLInside = (Polyline)FFFSortedList.GetByIndex(0);
        Polyline FFFSortedPLOutside = (Polyline)FFFSortedList.GetByIndex(1);

        // plE is the raised inner edge lowered by the inside wall height; the strip between plB
        // and plE forms the vertical inner wall.
        List<Point3d> divisionPointsE = new List<Point3d>();
        foreach (Point3d pt in divisionPointsB2)
        {
            Point3d ptTemp = new Point3d(pt);
            ptTemp.Y -= FaceFlangeInsideWallHeight;
            divisionPointsE.Add(ptTemp);
        }
        Polyline plE = new Polyline(divisionPointsE);

        Mesh HalfFaceFlangeOffset = MeshFromTwoPolylines(plB, plE);

        // The inside boundary of the offset strip is aligned with plE and joined to it, closing
        // the flange between wall and underside.
        if (!Curve.DoDirectionsMatch(FFFSortedPLInside.ToNurbsCurve(), plE.ToNurbsCurve()))
        {
            FFFSortedPLInside.Reverse();
        }
        Mesh FFFSortedMeshInside = MeshFromTwoPolylines(FFFSortedPLInside, plE);

        // Mesh to Subd and create Halfway and Fullthickness meshes
        SubD SubdFaceBrep = SubD.CreateFromMesh(FaceMesh);
        SubD SubDFaceFlangeFullOffset = SubD.CreateFromMesh(FullFaceFlangeOffset);
        SubD SubDHalfFaceFlangeOffset = SubD.CreateFromMesh(HalfFaceFlangeOffset);
        SubD SubDFaceFlangeFullInside = SubD.CreateFromMesh(FFFSortedMeshInside);

        // Holder flange
        // Offset base curve by the holder flange width outside and extrude upwards with thickness holder, then create surface on both ends to make a full body

        Curve HolderFlangeOutsideCurve = CreateOffsetCurve(BaseCurve, Plane.WorldZX, HolderFlangeWidth, true);
        Curve ExtrusionWidthCurve = CreateOffsetCurve(BaseCurve, Plane.WorldZX, ExtrusionThickness, false);

        Mesh HolderFlangeMesh = CreateMeshFromCurves(HolderFlangeOutsideCurve, ExtrusionWidthCurve, false);
        SubD SubDHolderFlange = SubD.CreateFromMesh(HolderFlangeMesh);


        Curve secondHolderCurve = HolderFlangeOutsideCurve.DuplicateCurve();
        secondHolderCurve.Translate(new Vector3d(0, HolderFlangeThickness, 0));
        Mesh HolderFlangeMesh2 = CreateMeshFromCurves(HolderFlangeOutsideCurve, secondHolderCurve, false);
        SubD SubDHolderFlange2 = SubD.CreateFromMesh(HolderFlangeMesh2);

        Curve DuplicateBaseCurve = BaseCurve.DuplicateCurve();
        DuplicateBaseCurve.Translate(new Vector3d(0, HolderFlangeThickness, 0));
        Mesh HolderFlangeMesh3 = CreateMeshFromCurves(DuplicateBaseCurve, secondHolderCurve, false);
        SubD SubDHolderFlange3 = SubD.CreateFromMesh(HolderFlangeMesh3);

        Curve DuplicateBaseCurve2 = ExtrusionWidthCurve.DuplicateCurve();
        DuplicateBaseCurve2.Translate(new Vector3d(0, HolderFlangeThickness, 0));
        Mesh HolderFlangeMesh4 = CreateMeshFromCurves(ExtrusionWidthCurve, DuplicateBaseCurve2, false);
        SubD SubDHolderFlange4 = SubD.CreateFromMesh(HolderFlangeMesh4);

        var RimLowerSortedList = new SortedList();
        // The shorter boundary of the top ring strip is the raised base curve, where the face
        // bulge attaches.
        Polyline[] HolderBottomRing = HolderFlangeMesh3.GetNakedEdges();
        foreach (Polyline pl in HolderBottomRing)
        {
            RimLowerSortedList.Add(pl.Length, pl);
        }
        Polyline SortedHolderBottomRing = (Polyline)RimLowerSortedList.GetByIndex(0);

        var RimMiddleSortedList = new SortedList();
        // Of the inner side strip's two boundaries, the one with the higher centre Y is the raised
        // extrusion curve, where the holder bulge attaches.
        Polyline[] HolderMiddleRing = HolderFlangeMesh4.GetNakedEdges();
        foreach (Polyline pl in HolderMiddleRing)
        {
            RimMiddleSortedList.Add(pl.CenterPoint().Y, pl);
        }
        Polyline SortedHolderMiddleRing = (Polyline)RimMiddleSortedList.GetByIndex(1);

        // Ring directions are matched to their partner polylines so the bulge strips pair points
        // in order.
        if (!Curve.DoDirectionsMatch(plA.ToNurbsCurve(), SortedHolderBottomRing.ToNurbsCurve()))
        {
            SortedHolderBottomRing.Reverse();
        }
        if (!Curve.DoDirectionsMatch(FFFSortedPLOutside.ToNurbsCurve(), SortedHolderMiddleRing.ToNurbsCurve()))
        {
            SortedHolderMiddleRing.Reverse();
        }
        // Face outline to the holder top ring with a bulge of 1, and the flange offset's outer
        // edge to the raised inner ring with 0.8.
        SubD FaceExtrusionBulge = CreateBulgedSubDFromPolylines(plA, SortedHolderBottomRing, 1);
        SubD HolderExtrusionBulge = CreateBulgedSubDFromPolylines(FFFSortedPLOutside, SortedHolderMiddleRing, 0.8);

        // Holder and face groups are joined with creased seams, the bulges smooth, then all is
        // joined creased; each step keeps only the first result.
        SubD JoinedTotalB = SubD.JoinSubDs(new List<SubD>{ SubDHolderFlange, SubDHolderFlange2, SubDHolderFlange3, SubDHolderFlange4}, 0.1, true)[0];
        SubD JoinedTotalA = SubD.JoinSubDs(new List<SubD>{ SubdFaceBrep, SubDHalfFaceFlangeOffset, SubDFaceFlangeFullInside, SubDFaceFlangeFullOffset}, 0.1, true)[0];
        SubD JoinedTotalC = SubD.JoinSubDs(new List<SubD>{ JoinedTotalA, FaceExtrusionBulge, HolderExtrusionBulge}, 0.1, false)[0];

        SubD JoinedTotalD = SubD.JoinSubDs(new List<SubD>{ JoinedTotalC, JoinedTotalB}, 0.1, true)[0];

        // Cushion layer, turquoise object material and Rendered display mode, so ClearCushionLayer
        // removes the object on the next run and ReadCushionIDFromFile finds it by name.
        ObjectAttributes JoinedCushionAtt = new ObjectAttributes
        {
            LayerIndex = ViewManager.Layers.CushionLayer(),
            ObjectColor = ViewManager.Colors.Turqoise,
            MaterialIndex = ViewManager.Materials.TurqoiseSemiTrans(),
            Name = Settings.Names.CushionObjectName
        };
        JoinedCushionAtt.SetDisplayModeOverride(DisplayModeDescription.FindByName("Rendered"));
        JoinedCushionAtt.MaterialSource = ObjectMaterialSource.MaterialFromObject;

        if (JoinedTotalD != null)
        {
            CushionGUID = RhinoDoc.ActiveDoc.Objects.AddSubD(JoinedTotalD, JoinedCushionAtt);
        }
        RhinoDoc.ActiveDoc.Views.Redraw();


    }
    #endregion

    #region Utilities

    /// <summary>
    /// Deletes every object on the curve preview layer, including locked, hidden and reference
    /// objects, so previews from an earlier run do not pile up.
    /// </summary>
    public static void ClearCurveLayer()
    {
        ObjectEnumeratorSettings settings = new ObjectEnumeratorSettings
        {
            LockedObjects = true,
            NormalObjects = true,
            ActiveObjects = true,
            ReferenceObjects = true,
            HiddenObjects = true,
            LayerIndexFilter = ViewManager.Layers.CurvePreviewLayer()
        };
        foreach (var item in RhinoDoc.ActiveDoc.Objects.GetObjectList(settings))
        {
            RhinoDoc.ActiveDoc.Objects.Delete(item);
        }
    }

    /// <summary>
    /// Same sweep for the cushion layer, clearing any earlier cushion before a new build.
    /// </summary>
    public static void ClearCushionLayer()
    {
        ObjectEnumeratorSettings settings = new ObjectEnumeratorSettings
        {
            LockedObjects = true,
            NormalObjects = true,
            ActiveObjects = true,
            ReferenceObjects = true,
            HiddenObjects = true,
            LayerIndexFilter = ViewManager.Layers.CushionLayer()
        };
        foreach (var item in RhinoDoc.ActiveDoc.Objects.GetObjectList(settings))
        {
            RhinoDoc.ActiveDoc.Objects.Delete(item);
        }
    }

    /// <summary>
    /// Returns the points where a curve crosses the world YZ plane (X = 0), with points closer than
    /// 0.1 merged, ordered from highest to lowest Z. Example: a closed outline crossing at Z 30 and
    /// Z -40 gives [Z 30, Z -40]; no crossings give an empty list.
    /// </summary>
    public static List<Point3d> GetYZIntersections(Curve InputCurve)
    {
        List<Point3d> ExitPoints = new List<Point3d>();
        CurveIntersections cisTop = Intersection.CurvePlane(InputCurve, Plane.WorldYZ, 0.001);

        if (cisTop != null)
        {
            foreach (IntersectionEvent ce in cisTop)
            {
                ExitPoints.Add(ce.PointA);
            }

            ExitPoints = Point3d.CullDuplicates(ExitPoints, 0.1).ToList();
        }

        ExitPoints = ExitPoints.OrderBy(i => i.Z).ToList();
        ExitPoints.Reverse();

        return ExitPoints;
    }

    /// <summary>
    /// Joins the YZ crossings of two curves with straight lines, top to top and bottom to bottom;
    /// different crossing counts return an empty list, which the sweeps then receive.
    /// </summary>
    public static List<Curve> CreateCrossSectionsOnYZ(Curve InputCurveA, Curve InputCurveB)
    {
        List<Point3d> InputCurveAPoints = GetYZIntersections(InputCurveA);
        List<Point3d> InputCurveBPoints = GetYZIntersections(InputCurveB);

        List<Curve> LineCrvs = new List<Curve>();

        if (InputCurveAPoints.Count != InputCurveBPoints.Count)
        {
            RhinoApp.WriteLine("CrossSections amount do not match");
            return LineCrvs;
        }
        else
        {
            int i = 0;
            foreach (Point3d pt in InputCurveAPoints)
            {
                LineCrvs.Add(new Line(pt, InputCurveBPoints[i]).ToNurbsCurve());
                i++;
            }
            return LineCrvs;
        }

    }

    /// <summary>
    /// Builds the two straight top and bottom sections and tilts them by InputAngle degrees about X
    /// at their start points, the second about -X so the two tilt in opposite senses; fewer than
    /// two crossings return an empty list.
    /// </summary>
    public static List<Curve> CreateAngledCrossSectionsOnYZ(Curve InputCurveA, Curve InputCurveB, double InputAngle)
    {
        List<Point3d> InputCurveAPoints = GetYZIntersections(InputCurveA);
        List<Point3d> InputCurveBPoints = GetYZIntersections(InputCurveB);

        List<Curve> LineCrvs = new List<Curve>();
        List<Curve> returnCrvs = new List<Curve>();

        if (InputCurveAPoints.Count != InputCurveBPoints.Count)
        {
            RhinoApp.WriteLine("CrossSections amount do not match");
            return returnCrvs;
        }
        else if (InputCurveAPoints.Count < 2)
        {
            RhinoApp.WriteLine("Expected different amount of CrossSection points");
            return returnCrvs;
        }
        else
        {
            int i = 0;
            foreach (Point3d pt in InputCurveAPoints)
            {
                LineCrvs.Add(new Line(pt, InputCurveBPoints[i]).ToNurbsCurve());
                i++;
            }
        }

        if (InputCurveAPoints[0].Z < InputCurveAPoints[1].Z)
        {
            LineCrvs.Reverse();
        }

        // Only the first two sections are rotated and returned.
        LineCrvs[0].Rotate(InputAngle * Math.PI / 180, Vector3d.XAxis, LineCrvs[0].PointAtStart);
        LineCrvs[1].Rotate(InputAngle * Math.PI / 180, -Vector3d.XAxis, LineCrvs[1].PointAtStart);

        returnCrvs.Add(LineCrvs[0]);
        returnCrvs.Add(LineCrvs[1]);
        return returnCrvs;

    }

    /// <summary>
    /// Builds a three-point cubic section at the top and bottom YZ crossings whose midpoint is
    /// pushed sideways by MidPointOffset; exactly two crossings are required on each curve,
    /// otherwise an empty list is returned.
    /// </summary>
    public static List<Curve> CreateCrossSectionBulgeOnYZ(Curve InputCurveA, Curve InputCurveB, double MidPointOffset)
    {
        List<Point3d> InputCurveAPoints = GetYZIntersections(InputCurveA);
        List<Point3d> InputCurveBPoints = GetYZIntersections(InputCurveB);

        List<Curve> arcCrvs = new List<Curve>();

        if (InputCurveAPoints.Count != InputCurveBPoints.Count)
        {
            RhinoApp.WriteLine("CrossSections amount do not match");
            return arcCrvs;
        }
        else if (InputCurveAPoints.Count != 2)
        {
            RhinoApp.WriteLine("Expected different amount of CrossSection points");
            return arcCrvs;
        }

        Line lineA = new Line(InputCurveAPoints[0], InputCurveBPoints[0]);
        Point3d midPointA = lineA.ToNurbsCurve().PointAtNormalizedLength(0.5);
        // Crossing the section direction with X gives a unit vector perpendicular to it within the
        // YZ plane. Example: a top line from (0,0,30) to (0,5,30) gives (0,0,-1); scaled by -1 the
        // midpoint moves to Z 31.
        Vector3d vectorPA = Vector3d.CrossProduct(lineA.Direction, Plane.WorldXY.XAxis);
        vectorPA.Unitize();
        Transform transPA = Transform.Translation(vectorPA * (-MidPointOffset));
        midPointA.Transform(transPA);
        arcCrvs.Add(Curve.CreateInterpolatedCurve(new List<Point3d> { InputCurveAPoints[0], midPointA, InputCurveBPoints[0] }, 3));

        Line lineB = new Line(InputCurveAPoints[1], InputCurveBPoints[1]);
        Point3d midPointB = lineB.ToNurbsCurve().PointAtNormalizedLength(0.5);
        Vector3d vectorPB = Vector3d.CrossProduct(lineB.Direction, Plane.WorldXY.XAxis);
        vectorPB.Unitize();
        // The bottom midpoint moves by +offset, mirroring the top so both bulges turn the same way
        // relative to the outline.
        Transform transPB = Transform.Translation(vectorPB * (MidPointOffset));
        midPointB.Transform(transPB);

        arcCrvs.Add(Curve.CreateInterpolatedCurve(new List<Point3d> { InputCurveAPoints[1], midPointB, InputCurveBPoints[1] }, 3));


        return arcCrvs;

    }

    /// <summary>
    /// Like the bulge sections but with true arcs of the given radius, at the top and bottom YZ
    /// crossings.
    /// </summary>
    public static List<Curve> CreateCrossSectionArcsOnYZ(Curve InputCurveA, Curve InputCurveB, double Radius)
    {
        List<Point3d> InputCurveAPoints = GetYZIntersections(InputCurveA);
        List<Point3d> InputCurveBPoints = GetYZIntersections(InputCurveB);

        List<Curve> arcCrvs = new List<Curve>();

        if (InputCurveAPoints.Count != InputCurveBPoints.Count)
        {
            RhinoApp.WriteLine("CrossSections amount do not match");
            return arcCrvs;
        }
        else if (InputCurveAPoints.Count != 2)
        {
            RhinoApp.WriteLine("Expected different amount of CrossSection points");
            return arcCrvs;
        }

        Line lineA = new Line(InputCurveAPoints[0], InputCurveBPoints[0]);
        Vector3d vectorPA = Vector3d.CrossProduct(lineA.Direction, Plane.WorldXY.XAxis);
        vectorPA.Unitize();
        // Distance from the circle centre to the chord; Radius minus it is the arc height.
        // Example: radius 5 and chord 6 give sqrt(25 - 9) = 4, so the middle point moves 1. A
        // chord longer than twice the radius gives NaN.
        double midPoint1 = Math.Sqrt(Math.Pow(Radius, 2) - (Math.Pow(lineA.Length, 2) / 4));

        arcCrvs.Add(new Arc(InputCurveAPoints[0], lineA.PointAt(0.5) - (vectorPA * (Radius - midPoint1)), InputCurveBPoints[0]).ToNurbsCurve());

        Line lineB = new Line(InputCurveAPoints[1], InputCurveBPoints[1]);
        Vector3d vectorPB = Vector3d.CrossProduct(lineB.Direction, Plane.WorldXY.XAxis);
        vectorPB.Unitize();
        double midPoint2 = Math.Sqrt(Math.Pow(Radius, 2) - (Math.Pow(lineB.Length, 2) / 4));

        arcCrvs.Add(new Arc(InputCurveAPoints[1], lineB.PointAt(0.5) + (vectorPB * (Radius - midPoint2)), InputCurveBPoints[1]).ToNurbsCurve());


        return arcCrvs;

    }

    /// <summary>
    /// Returns a copy that runs the same way as BaseCurve with its seam moved to the point nearest
    /// BaseCurve's start; BaseCurve must be set, and moving the seam only works on closed curves.
    /// </summary>
    public static Curve MatchDirectionAndStartPoint(Curve InputCurve)
    {
        Curve Output = InputCurve.DuplicateCurve();
        if (!Curve.DoDirectionsMatch(Output, BaseCurve))
        {
            Output.Reverse();
        }
        Output.ClosestPoint(BaseCurve.PointAtStart, out double closestPointParam3);
        Output.ChangeClosedCurveSeam(closestPointParam3);

        return Output;
    }

    /// <summary>
    /// Offsets both ways in the given plane with round corners at tolerance 0.01 and keeps the
    /// longer result when Bigger is true, the shorter otherwise; for a closed outline these are its
    /// outer and inner offsets. Only the first piece of each offset is used.
    /// </summary>
    public static Curve CreateOffsetCurve(Curve InputCurve, Plane InputPlane, double OffsetSize, bool Bigger)
    {
        Curve OutputCurve = null;

        Curve CopyOfCurveOut = InputCurve.Offset(InputPlane, OffsetSize, 0.01, CurveOffsetCornerStyle.Round)[0];
        Curve CopyOfCurveIn = InputCurve.Offset(InputPlane, -OffsetSize, 0.01, CurveOffsetCornerStyle.Round)[0];

        if (Bigger)
        {
            if (CopyOfCurveOut.GetLength() > CopyOfCurveIn.GetLength())
            {
                OutputCurve = CopyOfCurveOut;
            }
            else
            {
                OutputCurve = CopyOfCurveIn;
            }
        }
        else
        {
            if (CopyOfCurveOut.GetLength() < CopyOfCurveIn.GetLength())
            {
                OutputCurve = CopyOfCurveOut;
            }
            else
            {
                OutputCurve = CopyOfCurveIn;
            }
        }
        return OutputCurve;

    }

    /// <summary>
    /// Projects a curve onto the mesh along a direction; with several results it keeps those longer
    /// than 80 percent of FaceCurve and returns the one with the lowest bounding-box centre Y, or
    /// null if none qualifies.
    /// </summary>
    public static Curve ProjectCurve(Curve InputCurve, Mesh TargetMesh, Vector3d Direction)
    {
        Curve returnCurve = null;

        double tolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
        List<Curve> ProjCurveList = Curve.ProjectToMesh(InputCurve, TargetMesh, Direction, tolerance).ToList();
        SortedList ProjCurveSortedList = new SortedList();

        if (ProjCurveList.Count > 1)
        {
            foreach (var item in ProjCurveList)
            {
                // Example: a FaceCurve 200 long sets the cut at 160, so short fragments are
                // ignored; FaceCurve must already be set.
                if (item.GetLength() > FaceCurve.GetLength() * 0.8)
                {
                    ProjCurveSortedList.Add(item.GetBoundingBox(false).Center.Y, item);
                }
            }

            returnCurve = ProjCurveSortedList.Count > 0 ? (Curve)ProjCurveSortedList.GetByIndex(0) : null;

        }
        else if (ProjCurveList.Count == 1)
        {
            // A single projection is returned without the length check.
            returnCurve = ProjCurveList[0];
        }
        else
        {
            RhinoApp.WriteLine("Projection missed Scan");
        }

        return returnCurve;

    }

    /// <summary>
    /// Moves the seam of a closed curve to its YZ crossing with the lowest Z. The curve passed in
    /// is changed in place and returned, since returnCurve refers to the same object.
    /// </summary>
    public static Curve SeamOnYZ(Curve InputCurve)
    {
        Curve returnCurve = InputCurve;
        CurveIntersections cisTop = Intersection.CurvePlane(InputCurve, Plane.WorldYZ, 0.1);
        if (cisTop != null && cisTop.Count > 0)
        {
            List<Point3d> intersectionList = new List<Point3d>();
            List<double> intersectionListT = new List<double>();

            foreach (IntersectionEvent ce in cisTop)
            {
                intersectionList.Add(ce.PointA);
                intersectionListT.Add(ce.ParameterA);
            }
            SortedList ptSortedList = new SortedList();
            int i = 0;
            foreach (var pt in intersectionList)
            {
                // Crossings are keyed by Z, so index 0 is the lowest; two crossings at the same Z
                // would make SortedList.Add throw.
                ptSortedList.Add(pt.Z, intersectionListT[i]);
                i++;
            }

            returnCurve.ChangeClosedCurveSeam((double)ptSortedList.GetByIndex(0));
        }
        else
        {
            RhinoApp.WriteLine("No intersections found on YZ, returning without seam align");
            return InputCurve;
        }

        return returnCurve;

    }

    /// <summary>
    /// Joins two polylines of equal point count into a strip of quads; vertices of A come first,
    /// then those of B. Example: with 100 points each, quad 0 uses vertices 0, 1, 101 and 100, and
    /// 99 quads are made. Different counts return null.
    /// </summary>
    public static Mesh MeshFromTwoPolylines(Polyline PlA, Polyline PlB)
    {
        Mesh returnMesh = new Mesh();

        if (PlA.Count != PlB.Count)
        {
            return null;
        }

        returnMesh.Vertices.AddVertices(PlA);
        returnMesh.Vertices.AddVertices(PlB);

        List<int> indexA = Enumerable.Range(0, PlA.Count).ToList();
        List<int> indexA2 = Enumerable.Range(1, PlA.Count).ToList();
        List<int> indexB = Enumerable.Range(PlA.Count, PlA.Count).ToList();
        List<int> indexB2 = Enumerable.Range(PlA.Count + 1, PlA.Count - 1).ToList();

        // The loop stops one short of the count, so only the first Count - 1 entries of the index
        // lists are used; a closed ring needs its last point to repeat the first.
        for (int i = 0; i < PlA.Count - 1; i++)
        {
            int idxA1 = indexA[i];
            int idxA2 = indexA2[i];
            int idxB1 = indexB[i];
            int idxB2 = indexB2[i];

            returnMesh.Faces.AddFace(idxA1, idxA2, idxB2, idxB1);
        }

        returnMesh.FaceNormals.ComputeFaceNormals();
        returnMesh.Normals.ComputeNormals();
        returnMesh.Compact();
        return returnMesh;
    }

    /// <summary>
    /// Resamples two curves to closed 100-point polylines and meshes the strip between them; with
    /// resetSeam both seams are first moved onto the YZ crossing.
    /// </summary>
    public static Mesh CreateMeshFromCurves(Curve CrvA, Curve CrvB, bool resetSeam)
    {
        Curve crvA2 = CrvA;
        Curve crvB2 = CrvB;

        if (resetSeam)
        {
            crvA2 = SeamOnYZ(CrvA);
            crvB2 = SeamOnYZ(CrvB);
        }


        // When no seam reset happens, crvB2 is the caller's curve, so reversing it also reverses
        // the caller's copy.
        if (!Curve.DoDirectionsMatch(crvA2, crvB2))
        {
            crvB2.Reverse();
        }

        // Divide curves for polyline creation
        crvA2.DivideByCount(99, true, out Point3d[] divPointsA);
        crvB2.DivideByCount(99, true, out Point3d[] divPointsB);
        List<Point3d> divPointsA2 = new List<Point3d>(divPointsA);
        List<Point3d> divPointsB2 = new List<Point3d>(divPointsB);

        // Reset seam
        divPointsA2.Add(divPointsA2[0]);
        divPointsB2.Add(divPointsB2[0]);

        Polyline PlA = new Polyline(divPointsA2);
        Polyline PlB = new Polyline(divPointsB2);

        return MeshFromTwoPolylines(PlA, PlB);
    }

    /// <summary>
    /// Bulges the strip between two polylines: each pair of matching points gets a midpoint pushed
    /// along the flat strip's surface normal by Bulge, and two strips (A to midpoints, midpoints to
    /// B) are merged into one SubD.
    /// </summary>
    public static SubD CreateBulgedSubDFromPolylines(Polyline PlA, Polyline PlB, double Bulge)
    {
        Mesh originalMesh = MeshFromTwoPolylines(PlA, PlB);
        SubD originalSubD = SubD.CreateFromMesh(originalMesh);
        Brep originalBrep = originalSubD.ToBrep();

        List<Line> Lines = new List<Line>();
        List<Point3d> MidPoints = new List<Point3d>();
        List<Vector3d> SurfaceNormals = new List<Vector3d>();
        List<Point3d> MovedMidPoints = new List<Point3d>();

        int i = 0;
        foreach(Point3d pt in PlA)
        {
            Line tempLine = new Line(pt, PlB[i]);
            Lines.Add(tempLine);

            Point3d midPoint = tempLine.PointAtLength(tempLine.Length / 2);
            MidPoints.Add(midPoint);

            Point3d mp;
            ComponentIndex ci;
            double s, t;
            Vector3d normal;

            // The closest point search is limited to 0.5, which a midpoint of the flat strip lies
            // well within; the normal's side, and so the bulge side, follows the strip's winding.
            originalBrep.ClosestPoint(midPoint, out mp, out ci, out s, out t, 0.5, out normal);
            SurfaceNormals.Add(normal);
            
            MovedMidPoints.Add(midPoint + (normal * Bulge));
            
            i ++;
        }

        // Generate Polylines
        Polyline PlC = new Polyline(MovedMidPoints);
        
        // Generate Meshes
        Mesh mA = MeshFromTwoPolylines(PlA, PlC);
        Mesh mB = MeshFromTwoPolylines(PlC, PlB);
        mA.Append(mB);

        return SubD.CreateFromMesh(mA);
    }

    /// <summary>
    /// Selects only the stored cushion and runs Rhino's Export command on it; nothing happens when
    /// no id is stored or the object cannot be selected.
    /// </summary>
    public static void ExportCushion()
    {
        RhinoDoc.ActiveDoc.Objects.UnselectAll();
        if (CushionGUID != Guid.Empty)
        {
            if (RhinoDoc.ActiveDoc.Objects.Select(CushionGUID))
            {
                RhinoApp.RunScript("Export", false);
                RhinoDoc.ActiveDoc.Objects.UnselectAll();
            }
        }
    }


    /// <summary>
    /// Restores CushionGUID from objects named with the cushion name, the last one found winning;
    /// with no match the stored id stays as it was.
    /// </summary>
    public static void ReadCushionIDFromFile()
    {
        if (RhinoDoc.ActiveDoc != null)
        {
            ObjectEnumeratorSettings settings = new ObjectEnumeratorSettings
            {
                LockedObjects = true,
                NormalObjects = true,
                ActiveObjects = true,
                ReferenceObjects = true,
                HiddenObjects = true,
                NameFilter = Settings.Names.CushionObjectName
            };
            foreach (var item in RhinoDoc.ActiveDoc.Objects.GetObjectList(settings))
            {
                CushionGUID = item.Id;
            }
        }
    }

    #endregion




    /// <summary>
    /// Resets the three adjustable parameters to their defaults; until this runs they are 0, which
    /// would collapse the thickness offsets.
    /// </summary>
    public static void LoadDefaults()
    {
        FaceFlangeAngle = DefaultFaceFlangeAngle;
        FaceFlangeThickness = DefaultFaceFlangeThickness;
        ExtrusionThickness = DefaultExtrusionThickness;
    }


    // Acceptable margins in mm
    public static double CushionAcceptableMarginWidthMin = 20;
    public static double CushionAcceptableMarginWidthMax = 20;
    public static double CushionAcceptableMarginHeightMin = 20;
    public static double CushionAcceptableMarginHeightMax = 20;


}
