/*
 * Checks the plug-in's file handling: the reference curves and their names read at panel start, a
 * document with scan, landmarks and cushion saved and opened again, an opened scan lacking
 * landmarks, and exporting the cushion. Before each save, open or export, the path is put on
 * standard input with Host.Type, where the command's file prompt reads it. A "_New" command
 * between saving and opening empties the document, so only what was read back can satisfy the
 * assertions.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Child_Respiratory_Mask_Configurator.Models;
using Child_Respiratory_Mask_Configurator.ViewModels;
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Xunit;

namespace Child_Respiratory_Mask_Configurator.Tests
{
    public class FileTests
    {
        /// <summary>
        /// Each test starts with a new document and reset scan, cushion and landmark state.
        /// </summary>
        public FileTests() { Host.Start(); }

        [Fact]
        public void PanelStartReadsTheEightReferenceCurvesMatchingTheirNames()
        {
            Cushion.ExtrusionThickness = 2.5;

            RefCurves.LoadRefCurvesFromFile();
            RefCurves.LoadRefNames();

            Assert.Equal(8, RefCurves.RefNames.Count);
            for (int i = 0; i < 8; i++)
            {
                // Names hold height and width as H<digits> - W<digits>; a name containing H40 -
                // W35, for example, must match a height of 40 and a width of 35 to whole units.
                var size = Regex.Match(RefCurves.RefNames[i], @"H(\d+) - W(\d+)");
                Assert.Equal(double.Parse(size.Groups[1].Value), RefCurves.RefCurveHeights[i], 0);
                Assert.Equal(double.Parse(size.Groups[2].Value), RefCurves.RefCurveWidths[i], 0);
                Assert.Equal(7.5, RefCurves.GetCurve(i).GetBoundingBox(true).Max.Z, 1);
            }
        }

        [Fact]
        public void SavedScanLandmarksAndCushionAreReadBackWhenOpened()
        {
            var scan = Face.Scan();
            // The same mesh is added twice, once hidden under the source name and once under the
            // processed name.
            RhinoDoc.ActiveDoc.Objects.AddMesh(scan, new ObjectAttributes { Name = Settings.Names.ScanSourceObjectName, Mode = ObjectMode.Hidden });
            RhinoDoc.ActiveDoc.Objects.AddMesh(scan, new ObjectAttributes { Name = Settings.Names.ScanProcessedObjectName });
            foreach (var landmark in Face.Landmarks)
            {
                // Each landmark property is static and named like its dictionary key, so
                // reflection sets it with a null target before its point is drawn.
                typeof(Landmarks).GetProperty(landmark.Key).SetValue(null, Face.At(landmark.Value[0], landmark.Value[1]));
                Landmarks.DrawLandmarkPoint(landmark.Key);
            }
            RhinoDoc.ActiveDoc.Objects.AddSubD(SubD.CreateFromMesh(Mesh.CreateFromSphere(new Sphere(Point3d.Origin, 10), 8, 8)), new ObjectAttributes { Name = Settings.Names.CushionObjectName });
            var file = Host.TempFile(".3dm");
            // Kept to compare with the value read back from the file.
            var glabella = Landmarks.Glabella;

            Host.Type(file);
            IO.Save();
            // _New clears the document and the reset clears the landmark values, so what follows
            // can only come from the saved file.
            RhinoApp.RunScript("_New", false);
            Landmarks.ResetAndRemoveLandmarkPoints();
            Host.Type(file);
            IO.OpenScan();
            Scan.ReadScanIDFromFile();
            // True here because all eight landmark points were saved.
            Assert.True(Landmarks.ReadLandmarksFromFile());
            Cushion.ReadCushionIDFromFile();

            var original = Assert.Single(Host.Objects(Settings.Names.ScanSourceObjectName));
            Assert.Equal(original.Id, Scan.SourceScanGUID);
            Assert.Equal(ObjectMode.Hidden, original.Attributes.Mode);
            Assert.Equal(Assert.Single(Host.Objects(Settings.Names.ScanProcessedObjectName)).Id, Scan.ProcessedScanGUID);
            Assert.Equal(Assert.Single(Host.Objects(Settings.Names.CushionObjectName)).Id, Cushion.CushionGUID);
            Assert.True(glabella.DistanceTo(Landmarks.Glabella) < 0.05);
            // The drawn landmark points keep their layer through the save and open.
            Assert.Equal(Settings.Names.LandmarksObjectsLayerName, RhinoDoc.ActiveDoc.Layers[Host.Objects(Settings.Names.LandmarkObjectsGlabella)[0].Attributes.LayerIndex].Name);
        }

        [Fact]
        public void OpenedScanWithoutLandmarksLeavesThemNotSetSoAlignScanMovesNothing()
        {
            // Imported without the noise meshes and processed, but no landmark is set before
            // saving.
            Face.Import(false);
            Scan.ProcessScan();
            var file = Host.TempFile(".3dm");
            Host.Type(file);
            IO.Save();
            RhinoApp.RunScript("_New", false);
            Host.Type(file);
            IO.OpenScan();
            Scan.ReadScanIDFromFile();

            // With no landmark points in the file, reading reports false.
            Assert.False(Landmarks.ReadLandmarksFromFile());

            // Only three of the eight landmarks are set, so alignment must refuse, report it and
            // leave the processed scan's centre where it was.
            Face.SetLandmarks(3);
            var before = RhinoDoc.ActiveDoc.Objects.FindGeometry(Scan.ProcessedScanGUID).GetBoundingBox(true).Center;
            Assert.Contains("Landmarks not complete", Host.Output(Transformations.AlignScan));
            Assert.Equal(before, RhinoDoc.ActiveDoc.Objects.FindGeometry(Scan.ProcessedScanGUID).GetBoundingBox(true).Center);
        }

        [Fact]
        public void ExportCushionWritesTheCushionToTheFileNamed()
        {
            var file = Host.TempFile(".3dm");
            Host.Type(file);
            // No cushion exists yet, so exporting must write no file at the typed path.
            Cushion.ExportCushion();
            Assert.False(File.Exists(file));

            var sphere = Mesh.CreateFromSphere(new Sphere(new Point3d(1, 2, 3), 10), 8, 8);
            // An unnamed scan mesh sits beside the cushion so that the export has to pick the
            // cushion alone.
            RhinoDoc.ActiveDoc.Objects.AddMesh(Face.Scan(), new ObjectAttributes());
            Cushion.CushionGUID = RhinoDoc.ActiveDoc.Objects.AddSubD(SubD.CreateFromMesh(sphere), new ObjectAttributes { Name = Settings.Names.CushionObjectName });
            Host.Type(file);
            Cushion.ExportCushion();

            var exported = Assert.Single(File3dm.Read(file).Objects);
            Assert.Equal(Settings.Names.CushionObjectName, exported.Name);
            // The cushion comes back from the file as a Mesh with the vertex count and centre of
            // the sphere it was built from.
            Assert.Equal(sphere.Vertices.Count, ((Mesh)exported.Geometry).Vertices.Count);
            Assert.Equal(sphere.GetBoundingBox(true).Center, exported.Geometry.GetBoundingBox(true).Center);
        }
    }
}
