/*
 * Checks the cushion model end to end in a loaded plug-in. Each test gets a fresh document with
 * the reference curves loaded and size index 1 chosen, then builds the synthetic face from Host as
 * an imported, cleaned, landmarked and aligned scan. It then runs face-curve generation, size
 * advice or the SubD cushion calculation and inspects the geometry, document layers and
 * command-line output. CalculatedCushion runs the calculation and returns the single object named
 * as the cushion, and Fingerprint reduces that object's render mesh to one number so cushions can
 * be compared.
 */
using System;
using System.Linq;
using Child_Respiratory_Mask_Configurator.Models;
using Child_Respiratory_Mask_Configurator.ViewModels;
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Xunit;

namespace Child_Respiratory_Mask_Configurator.Tests
{
    public class CushionTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test begins with a new document,
        /// reset model state, the reference curves loaded and size index 1 chosen.
        /// </summary>
        public CushionTests()
        {
            Host.Start();
            LoadReferenceCurves();
        }

        /// <summary>As the panel's constructor does.</summary>
        static void LoadReferenceCurves()
        {
            RefCurves.LoadRefCurvesFromFile();
            RefCurves.LoadRefNames();
            Cushion.ChosenSize = 1;
        }

        /// <summary>Clean Scan, the eight landmarks and Align Scan.</summary>
        static Mesh AlignedFace()
        {
            Face.Import();
            Face.CleanAndSetLandmarks();
            Transformations.AlignScan();
            // Looked up by Scan.ProcessedScanGUID after alignment, so the mesh returned is the
            // processed scan in its aligned place.
            return (Mesh)RhinoDoc.ActiveDoc.Objects.FindGeometry(Scan.ProcessedScanGUID);
        }

        static RhinoObject CalculatedCushion()
        {
            Cushion.CalculateSubDCushion2();
            // Assert.Single fails when the calculation leaves no cushion or more than one object
            // with the cushion name, so every call also checks that an earlier cushion was
            // replaced.
            return Assert.Single(Host.Objects(Settings.Names.CushionObjectName));
        }

        static double Fingerprint(RhinoObject cushion)
        {
            // Sums X + 2Y + 3Z over all render-mesh vertices, and the unequal weights keep simple
            // shifts from cancelling: a vertex moved +1 in X and -1 in Z still changes the total
            // by 1 - 3 = -2.
            var mesh = cushion.GetMeshes(MeshType.Render)[0];
            return Enumerable.Range(0, mesh.Vertices.Count).Sum(i => mesh.Vertices[i].X + 2 * mesh.Vertices[i].Y + 3 * mesh.Vertices[i].Z);
        }

        [Fact]
        public void FaceCurvesAreClosedOnTheScanTheFlangeInside()
        {
            var scan = AlignedFace();

            // Generated twice so that the name check at the end proves a second run replaces the
            // preview curves instead of adding duplicates.
            Cushion.GenerateFaceCurves2();
            Cushion.GenerateFaceCurves2();

            foreach (var curve in new[] { Cushion.ProjectedFaceCurve, Cushion.ProjectedFaceFlangeWidthCurve })
            {
                Assert.True(curve.IsClosed);
                curve.DivideByCount(50, true, out Point3d[] points);
                // Each of the 50 division points must lie within 0.05 of the scan, so the curves
                // really sit on its surface.
                Assert.All(points, p => Assert.True(scan.ClosestPoint(p).DistanceTo(p) < 0.05));
                // A closed loop around the face's midline crosses the world YZ plane, x = 0,
                // exactly twice.
                Assert.Equal(2, Intersection.CurvePlane(curve, Plane.WorldYZ, 0.1).Count);
            }
            Cushion.ProjectedFaceFlangeWidthCurve.DivideByCount(50, true, out Point3d[] flange);
            // Every flange point must fall inside the face curve when both are seen in the world
            // ZX plane.
            Assert.All(flange, p => Assert.Equal(PointContainment.Inside, Cushion.ProjectedFaceCurve.Contains(p, Plane.WorldZX, 0.1)));
            var layer = RhinoDoc.ActiveDoc.Layers.FindName(Settings.Names.CurvePreviewLayerName, 0).Index;
            var names = RhinoDoc.ActiveDoc.Objects.GetObjectList(new ObjectEnumeratorSettings { LayerIndexFilter = layer }).Select(o => o.Name).OrderBy(n => n);
            Assert.Equal(new[] { "ProjectedFaceCurve", "ProjectedFaceFlangeWidthCurve" }, names);
        }

        [Fact]
        public void FaceCurvesThatMissTheScanAreNotAddedNorUsedByTheCushion()
        {
            AlignedFace();
            Cushion.GenerateFaceCurves2();
            // Pointing the processed scan at a small sphere 500 units away makes the next
            // projection miss it.
            Scan.ProcessedScanGUID = RhinoDoc.ActiveDoc.Objects.AddMesh(Mesh.CreateFromSphere(new Sphere(new Point3d(500, 0, 0), 5), 8, 8), new ObjectAttributes());

            Assert.Contains("Projection missed Scan", Host.Output(Cushion.GenerateFaceCurves2));

            var layer = RhinoDoc.ActiveDoc.Layers.FindName(Settings.Names.CurvePreviewLayerName, 0).Index;
            // The preview layer ends empty: the curves of the first run are gone and the missed
            // ones were not added.
            Assert.Empty(RhinoDoc.ActiveDoc.Objects.GetObjectList(new ObjectEnumeratorSettings { LayerIndexFilter = layer }));
            // Neither cushion calculation may build a cushion once the face curves have failed.
            Cushion.CalculateSubDCushion2();
            Cushion.CalculateSubDCushion();
            Assert.Empty(Host.Objects(Settings.Names.CushionObjectName));
        }

        [Fact]
        public void FaceCurvesWithoutLandmarksReportTheFailureAndLeaveNoCushion()
        {
            AlignedFace();
            Cushion.GenerateFaceCurves2();
            // With the landmarks removed, the face curves cannot be generated again, and the
            // cushion calculation must say so on the command line.
            Landmarks.ResetAndRemoveLandmarkPoints();

            Assert.Contains("Generating face curves failed", Host.Output(Cushion.CalculateSubDCushion2));

            Assert.Empty(Host.Objects(Settings.Names.CushionObjectName));
        }

        [Fact]
        public void EarlierCushionStepsGiveNothingForTooFewCrossingsOrSplitPieces()
        {
            AlignedFace();
            Cushion.GenerateFaceCurves2();
            Cushion.BaseCurve = RefCurves.GetCurve(Cushion.ChosenSize);
            var away = Cushion.ProjectedFaceCurve.DuplicateCurve();
            // Moved 500 along X, the copy lies far from the plane x = 0, so it has no YZ
            // crossings, unlike the two of the original.
            away.Translate(new Vector3d(500, 0, 0));

            // One curve with crossings and one without give no cross sections, and so does the
            // moved curve paired with itself.
            Assert.Empty(Cushion.CreateAngledCrossSectionsOnYZ(Cushion.ProjectedFaceCurve, away, 0));
            Assert.Empty(Cushion.CreateAngledCrossSectionsOnYZ(away, away, 0));
            // A surface made from a SubD sphere away from the face yields null instead of a flange
            // offset surface.
            Assert.Null(Cushion.GenerateFaceFlangeOffsetSurface(SubD.CreateFromMesh(Mesh.CreateFromSphere(new Sphere(new Point3d(500, 0, 0), 5), 8, 8)).ToBrep()));
        }

        [Fact]
        public void SizeAdviceIsTheReferenceClosestInWidthAndHeight()
        {
            AlignedFace();
            Cushion.GenerateFaceCurves2();
            Cushion.CalculateSizeAdvice();

            // The width is measured along X between the mouth corners and the height along Z from
            // nasion to pogonion, both to nine decimals.
            Assert.Equal(Math.Abs(Landmarks.CheilionLeft.X - Landmarks.CheilionRight.X), Cushion.CheilionDistance, 9);
            Assert.Equal(Math.Abs(Landmarks.Nasion.Z - Landmarks.Pogonion.Z), Cushion.NasionPogonionDistance, 9);
            // For this face all eight sizes are flagged good.
            Assert.Equal(Enumerable.Repeat(true, 8), Cushion.GoodSize);

            // Width alone points to size 3, height alone to size 6: together they advise size 5.
            Landmarks.CheilionLeft = new Point3d(20.5, 0, -40);
            // These give a width of 20.5 - (-20.5) = 41 and a height of 0 - (-73) = 73; the Y of 5
            // on Pogonion does not count, since the height uses Z only.
            Landmarks.CheilionRight = new Point3d(-20.5, 0, -40);
            Landmarks.Nasion = new Point3d(0, 0, 0);
            Landmarks.Pogonion = new Point3d(0, 5, -73);
            Cushion.CalculateSizeAdvice();
            // The advice is an index from zero, so the size 5 of the comment above shows as 4.
            Assert.Equal(4, Cushion.AdviceSize);

            // Without reference heights the advice must leave GoodSize empty rather than throw.
            RefCurves.RefCurveHeights = null;
            Cushion.CalculateSizeAdvice();
            Assert.Empty(Cushion.GoodSize);
        }

        [Fact]
        public void CalculateCushionSpansFromTheFaceCurveToTheHolderFlange()
        {
            AlignedFace();

            // Calculated twice; the single-object check in CalculatedCushion then shows that the
            // second run replaced the first.
            CalculatedCushion();
            var cushion = CalculatedCushion();

            Assert.Equal(Cushion.CushionGUID, cushion.Id);
            Assert.Equal(RhinoDoc.ActiveDoc.Layers.FindName(Settings.Names.CushionLayerName, 0).Index, cushion.Attributes.LayerIndex);
            Assert.IsType<SubD>(cushion.Geometry);
            var box = cushion.Geometry.GetBoundingBox(true);
            // The cushion reaches from the face curve's largest Y, to one decimal, down to Y = 0.
            Assert.Equal(Cushion.ProjectedFaceCurve.GetBoundingBox(true).Max.Y, box.Max.Y, 1);
            Assert.Equal(0, box.Min.Y, 6);
            // Its X extent equals the reference width of size index 1 plus the holder flange on
            // both sides, to whole units.
            Assert.Equal(RefCurves.RefCurveWidths[1] + 2 * Cushion.HolderFlangeWidth, box.Diagonal.X, 0);

            var file = Host.TempFile(".3dm");
            // The export path is queued on standard input before the call, where the export's file
            // prompt reads it.
            Host.Type(file);
            Cushion.ExportCushion();
            Assert.Equal(Settings.Names.CushionObjectName, Assert.Single(File3dm.Read(file).Objects).Name);
        }

        [Fact]
        public void ChosenSizeAndSlidersReachTheCushion()
        {
            AlignedFace();
            Cushion.ChosenSize = 7;
            var defaults = Fingerprint(CalculatedCushion());
            // Size index 7 changes the width to that reference's width plus the flange on both
            // sides.
            Assert.Equal(RefCurves.RefCurveWidths[7] + 2 * Cushion.HolderFlangeWidth, Host.Objects(Settings.Names.CushionObjectName)[0].Geometry.GetBoundingBox(true).Diagonal.X, 0);

            Cushion.ExtrusionThickness = 3;
            // Each slider must move the fingerprint at three decimals on its own; LoadDefaults
            // between the changes keeps only one value off its default at a time.
            Assert.NotEqual(defaults, Fingerprint(CalculatedCushion()), 3);
            Cushion.LoadDefaults();
            Cushion.FaceFlangeThickness = 4;
            Assert.NotEqual(defaults, Fingerprint(CalculatedCushion()), 3);
            Cushion.LoadDefaults();
            Cushion.FaceFlangeAngle = 20;
            Assert.NotEqual(defaults, Fingerprint(CalculatedCushion()), 3);
        }
    }
}
