/*
 * Tests scan cleanup, landmark picking, scan alignment and measurement against a running Rhino
 * host, checking document objects by name, layer and mode, plus the static GUIDs and points kept
 * on Scan and Landmarks. Most tests import a synthetic face, with or without extra noise meshes,
 * then call Scan.ProcessScan before picking landmarks or aligning. Host.Type is called before each
 * SetLandmarkPoint call with the text that answers its point prompt. Host.Output runs an action
 * and returns the command-line text, so failure messages can be asserted.
 */
using System;
using System.Linq;
using Child_Respiratory_Mask_Configurator.Models;
using Child_Respiratory_Mask_Configurator.ViewModels;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Xunit;

namespace Child_Respiratory_Mask_Configurator.Tests
{
    public class ScanTests
    {
        /// <summary>
        /// xUnit creates a new instance for every test method, so Host.Start runs before each test.
        /// </summary>
        public ScanTests() { Host.Start(); }

        [Fact]
        public void CleanScanKeepsTheLargestMeshAndAddsTheRemeshedCopy()
        {
            Face.Import();
            // The added sphere sits far from the face, so removing it can only come from the
            // cleanup step and not from any overlap with the face.
            RhinoDoc.ActiveDoc.Objects.AddMesh(Mesh.CreateFromSphere(new Sphere(new Point3d(-200, 0, 0), 5), 8, 8), new ObjectAttributes()); // a copy of a noise mesh: equal volumes
            Scan.ProcessScan();

            var original = Assert.Single(Host.Objects(Settings.Names.ScanSourceObjectName));
            var processed = Assert.Single(Host.Objects(Settings.Names.ScanProcessedObjectName));
            // Only the hidden source and its remeshed copy remain, so every smaller mesh was
            // deleted, including the added copy whose volume ties with a noise mesh.
            Assert.Equal(2, Host.Objects().Count);
            Assert.Equal(ObjectMode.Hidden, original.Attributes.Mode);
            Assert.Equal(RhinoDoc.ActiveDoc.Layers.FindName(Settings.Names.ScanObjectsLayerName, 0).Index, processed.Attributes.LayerIndex);
            Assert.Equal(original.Id, Scan.SourceScanGUID);
            Assert.Equal(processed.Id, Scan.ProcessedScanGUID);
            // Remeshing must keep the shape's extent: the bounding-box volumes agree to 6 decimal
            // places.
            Assert.Equal(original.Geometry.GetBoundingBox(true).Volume, processed.Geometry.GetBoundingBox(true).Volume, 6);
        }

        [Fact]
        public void CleanScanOfTheFaceAloneDeletesNothing()
        {
            // Without noise the face is the only object, so it is the largest mesh and must be
            // kept as the source.
            Face.Import(noise: false);
            var face = Assert.Single(Host.Objects());

            Scan.ProcessScan();

            Assert.Equal(face.Id, Scan.SourceScanGUID);
            Assert.Single(Host.Objects(Settings.Names.ScanProcessedObjectName));
        }

        [Fact]
        public void SetLandmarkDrawsTheClosestScanPointAsANamedSphere()
        {
            Face.Import();
            Scan.ProcessScan();
            var scan = (Mesh)RhinoDoc.ActiveDoc.Objects.FindGeometry(Scan.ProcessedScanGUID);
            var typed = Face.At(14, -30, 1);

            // Every landmark is first set to the same point so that all eight spheres exist before
            // one is moved.
            foreach (var name in Face.Landmarks.Keys)
            {
                Host.Type(FormattableString.Invariant($"{typed.X},{typed.Y},{typed.Z}"));
                Assert.True(Landmarks.SetLandmarkPoint(name));
            }
            // Setting NasalAlaLeft a second time must replace its sphere: the single match and the
            // count of 8 both check that no extra sphere is added.
            Host.Type(FormattableString.Invariant($"{typed.X + 1},{typed.Y},{typed.Z}"));
            Assert.True(Landmarks.SetLandmarkPoint("NasalAlaLeft"));

            var expected = scan.ClosestPoint(new Point3d(typed.X + 1, typed.Y, typed.Z));
            Assert.True(expected.DistanceTo(Landmarks.NasalAlaLeft) < 1e-9);
            Assert.True(Face.At(14, -30).DistanceTo(Landmarks.NasalAlaLeft) < 0.5);
            var sphere = Assert.Single(Host.Objects(Settings.Names.LandmarkObjectsNasalAlaLeft));
            Assert.Equal(RhinoDoc.ActiveDoc.Layers.FindName(Settings.Names.LandmarksObjectsLayerName, 0).Index, sphere.Attributes.LayerIndex);
            var box = sphere.Geometry.GetBoundingBox(true);
            Assert.True(box.Center.DistanceTo(expected) < 0.05);
            // A Z extent of 4 means the marker sphere has a radius of 2.
            Assert.Equal(4, box.Diagonal.Z, 6);
            Assert.Equal(8, Host.Objects().Count(o => o.Name.StartsWith("CMRC_Plugin_Landmark_")));
        }

        [Fact]
        public void SetLandmarkFailsWithoutAProcessedScanOrAPoint()
        {
            // No scan has been processed yet, so the call fails before any point is placed.
            Host.Type("1,2,3");
            Assert.Contains("No processed scan found", Host.Output(() => Assert.False(Landmarks.SetLandmarkPoint("Nasion"))));

            Face.Import(noise: false);
            Scan.ProcessScan();
            // Empty input gives no point, so the call fails and no Nasion sphere is drawn.
            Host.Type("");
            Assert.False(Landmarks.SetLandmarkPoint("Nasion"));
            Assert.Empty(Host.Objects(Settings.Names.LandmarkObjectsNasion));
        }

        [Fact]
        public void AlignScanPutsTheLandmarksOnTheAxes()
        {
            Face.Import();
            Face.CleanAndSetLandmarks();
            var scan = RhinoDoc.ActiveDoc.Objects.FindGeometry(Scan.ProcessedScanGUID);
            // The closest scan point to Nasion is taken before alignment so the size of the move
            // can be checked afterwards.
            var nasionOnScan = ((Mesh)scan.Duplicate()).ClosestPoint(Landmarks.Nasion);

            Transformations.AlignScan();

            // Nasion is moved to the origin, then along Y with pronasale to Y = 0.
            Assert.Equal((0.0, 0.0), (Math.Round(Landmarks.Nasion.X, 6), Math.Round(Landmarks.Nasion.Z, 6)));
            Assert.True(Landmarks.CheilionLeft - Landmarks.CheilionRight is var width && width.X > 0 && Math.Abs(width.Y) < 1e-3 && Math.Abs(width.Z) < 1e-3);
            Assert.True(Landmarks.Glabella - Landmarks.Pogonion is var height && height.Z > 0 && Math.Abs(height.X) < 1e-3 && Math.Abs(height.Y) < 1e-3);
            Assert.Equal(0, Landmarks.Pronasale.Y, 9);
            // The mouth-corner distance rounds to 44 at 0 decimal places.
            Assert.Equal(44, Measurements.CalcWidth(), 0);
            var moved = (Mesh)RhinoDoc.ActiveDoc.Objects.FindGeometry(Scan.ProcessedScanGUID);
            Assert.True(moved.ClosestPoint(Landmarks.Nasion).DistanceTo(Landmarks.Nasion) < 1e-6);
            // Both the scan and the landmarks moved by more than 10 units, yet Nasion still lies
            // on the moved scan.
            Assert.True(nasionOnScan.DistanceTo(Landmarks.Nasion) > 10);
            var sphere = Assert.Single(Host.Objects(Settings.Names.LandmarkObjectsPronasale));
            Assert.True(sphere.Geometry.GetBoundingBox(true).Center.DistanceTo(Landmarks.Pronasale) < 0.05);
        }

        [Fact]
        public void AlignScanWithALandmarkMissingMovesNothing()
        {
            Face.Import();
            Face.CleanAndSetLandmarks();
            // Origin counts as an unset landmark, so the set is incomplete.
            Landmarks.Pogonion = Point3d.Origin;
            var before = RhinoDoc.ActiveDoc.Objects.FindGeometry(Scan.ProcessedScanGUID).GetBoundingBox(true).Center;

            Assert.Contains("Landmarks not complete", Host.Output(Transformations.AlignScan));

            Assert.Equal(before, RhinoDoc.ActiveDoc.Objects.FindGeometry(Scan.ProcessedScanGUID).GetBoundingBox(true).Center);
            // Both measurements give 0 while a landmark is unset.
            Assert.Equal(0, Measurements.CalcWidth());
            Assert.Equal(0, Measurements.CalcHeight());
        }

        [Fact]
        public void LandmarksAreResetHiddenAndMeasured()
        {
            Face.Import();
            Face.CleanAndSetLandmarks();
            Scan.SetScanDisplayMode();

            Assert.Equal(Landmarks.Nasion.DistanceTo(Landmarks.Pogonion), Measurements.CalcHeight(), 9);
            Assert.Equal(Landmarks.CheilionLeft.DistanceTo(Landmarks.CheilionRight), Measurements.CalcWidth(), 9);
            Assert.Equal(RhinoDoc.ActiveDoc.Layers.FindName(Settings.Names.ScanObjectsLayerName, 0).Index, RhinoDoc.ActiveDoc.Objects.FindId(Scan.SourceScanGUID).Attributes.LayerIndex);

            Landmarks.HideLandmarkPoints();
            Assert.False(RhinoDoc.ActiveDoc.Layers.FindName(Settings.Names.LandmarksObjectsLayerName, 0).IsVisible);

            Landmarks.ResetAndRemoveLandmarkPoints();
            Assert.Equal(Point3d.Origin, Landmarks.Glabella);
            Assert.False(Landmarks.LandmarksComplete());
            Assert.DoesNotContain(Host.Objects(), o => o.Name != null && o.Name.StartsWith("CMRC_Plugin_Landmark_"));

            // A new document no longer holds the source scan, so the display-mode call reports
            // that it is missing.
            RhinoApp.RunScript("_New", false);
            Assert.Contains("Couldn't find Originalscan", Host.Output(Scan.SetScanDisplayMode));
        }
    }
}
