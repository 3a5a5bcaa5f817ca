using System;
using System.ComponentModel;
using System.Linq;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.DocObjects;
using System.Collections.Generic;
using Child_Respiratory_Mask_Configurator.ViewModels;

namespace Child_Respiratory_Mask_Configurator.Models
{
    /// <summary>
    /// Represents a set of facial landmark coordinates (3D points) and provides
    /// functionality to read, set, visualize and reset landmark data from Rhino documents.
    /// </summary>
    public class Landmarks : INotifyPropertyChanged
    {
        #region Public Static Properties

        /// <summary>
        /// 3D point of the Glabella landmark.
        /// </summary>
        public static Point3d Glabella { get; set; }

        /// <summary>
        /// 3D point of the Nasion landmark.
        /// </summary>
        public static Point3d Nasion { get; set; }

        /// <summary>
        /// 3D point of the left nasal alar landmark.
        /// </summary>
        public static Point3d NasalAlaLeft { get; set; }

        /// <summary>
        /// 3D point of the right nasal alar landmark.
        /// </summary>
        public static Point3d NasalAlaRight { get; set; }

        /// <summary>
        /// 3D point of the Pronasale landmark.
        /// </summary>
        public static Point3d Pronasale { get; set; }

        /// <summary>
        /// 3D point of the left Cheilion landmark.
        /// </summary>
        public static Point3d CheilionLeft { get; set; }

        /// <summary>
        /// 3D point of the right Cheilion landmark.
        /// </summary>
        public static Point3d CheilionRight { get; set; }

        /// <summary>
        /// 3D point of the Pogonion landmark.
        /// </summary>
        public static Point3d Pogonion { get; set; }

        #endregion

        #region Public methods

        /// <summary>
        /// Reads all landmark coordinates from the active Rhino document objects.
        /// </summary>
        /// <returns>True if all landmark coordinates have been loaded successfully.</returns>
        public static bool ReadLandmarksFromFile()
        {
            bool complete = false;

            // Each landmark is read back from the sphere object named for it. A missing or
            // duplicated name leaves that landmark at the origin, which LandmarksComplete then
            // reports as unset.
            Glabella = ReadOneLandmark(Settings.Names.LandmarkObjectsGlabella);
            Nasion = ReadOneLandmark(Settings.Names.LandmarkObjectsNasion);
            NasalAlaLeft = ReadOneLandmark(Settings.Names.LandmarkObjectsNasalAlaLeft);
            NasalAlaRight = ReadOneLandmark(Settings.Names.LandmarkObjectsNasalAlaRight);
            Pronasale = ReadOneLandmark(Settings.Names.LandmarkObjectsPronasale);
            CheilionLeft = ReadOneLandmark(Settings.Names.LandmarkObjectsCheilionLeft);
            CheilionRight = ReadOneLandmark(Settings.Names.LandmarkObjectsCheilionRight);
            Pogonion = ReadOneLandmark(Settings.Names.LandmarkObjectsPogonion);

            if (LandmarksComplete())
            {
                complete = true;
            }

            return complete;
        }

        /// <summary>
        /// Reads a single landmark coordinate from the active Rhino document.
        /// </summary>
        /// <param name="name">The name of the landmark object to read.</param>
        /// <returns>The 3D point of the landmark or Point3d.Origin if not found or ambiguous.</returns>
        public static Point3d ReadOneLandmark(string name)
        {
            // The origin doubles as the "not set" value throughout this class. It is returned both
            // when nothing matches and when more than one object matches.
            Point3d found = Point3d.Origin;

            ObjectEnumeratorSettings settings = new ObjectEnumeratorSettings();
            settings.NameFilter = name;

            List<RhinoObject> objectList = new List<RhinoObject>();

            foreach (RhinoObject rhinoObj in RhinoDoc.ActiveDoc.Objects.GetObjectList(settings))
            {
                objectList.Add(rhinoObj);
            }

            if (objectList.Count == 0) { return found; }
            else if (objectList.Count == 1)
            {
                // With exactly one match, the bounding-box centre is used. For a sphere drawn by
                // DrawLandmarkPoint, that is approximately the point the sphere was drawn around.
                found = objectList[0].Geometry.GetBoundingBox(true).Center;
            }
            return found;
        }

        /// <summary>
        /// Sets a landmark point based on the name, projecting selection onto processed scan geometry.
        /// </summary>
        /// <param name="LandmarkName">The name of the landmark to set.</param>
        /// <returns>True if landmark point was successfully set; false otherwise.</returns>
        public static bool SetLandmarkPoint(string LandmarkName)
        {
            Point3d landmarkPoint = new Point3d();

            // FindGeometry runs before the empty-Guid test below. The cast assumes the processed
            // scan object holds a mesh.
            Mesh processedScanGeometry = (Mesh)RhinoDoc.ActiveDoc.Objects.FindGeometry(Scan.ProcessedScanGUID);

            if (Scan.ProcessedScanGUID != Guid.Empty && processedScanGeometry != null)
            {
                Rhino.Input.Custom.GetPoint gp = new Rhino.Input.Custom.GetPoint();

                // Constraining to the processed mesh keeps the pick on the scan surface.
                // ClosestPoint below then snaps the picked location onto the mesh itself.
                gp.Constrain(processedScanGeometry, false);
                gp.Get();

                // Only a valid picked point changes a landmark. Otherwise false is returned and
                // nothing is stored or drawn.
                if (gp.Point().IsValid)
                {
                    Point3d pt = gp.Point();
                    landmarkPoint = processedScanGeometry.ClosestPoint(pt);

                    // LandmarkName must match one of these eight strings exactly, case included.
                    // Any other value returns false and discards the point. Each property is
                    // assigned before DrawLandmarkPoint because that method reads the stored
                    // property, not the picked point.
                    if (LandmarkName == "Glabella")
                    {
                        Glabella = landmarkPoint;
                        DrawLandmarkPoint(LandmarkName);
                        return true;
                    }
                    else if (LandmarkName == "Nasion")
                    {
                        Nasion = landmarkPoint;
                        DrawLandmarkPoint(LandmarkName);
                        return true;
                    }
                    else if (LandmarkName == "NasalAlaLeft")
                    {
                        NasalAlaLeft = landmarkPoint;
                        DrawLandmarkPoint(LandmarkName);
                        return true;
                    }
                    else if (LandmarkName == "NasalAlaRight")
                    {
                        NasalAlaRight = landmarkPoint;
                        DrawLandmarkPoint(LandmarkName);
                        return true;
                    }
                    else if (LandmarkName == "Pronasale")
                    {
                        Pronasale = landmarkPoint;
                        DrawLandmarkPoint(LandmarkName);
                        return true;
                    }
                    else if (LandmarkName == "CheilionLeft")
                    {
                        CheilionLeft = landmarkPoint;
                        DrawLandmarkPoint(LandmarkName);
                        return true;
                    }
                    else if (LandmarkName == "CheilionRight")
                    {
                        CheilionRight = landmarkPoint;
                        DrawLandmarkPoint(LandmarkName);
                        return true;
                    }
                    else if (LandmarkName == "Pogonion")
                    {
                        Pogonion = landmarkPoint;
                        DrawLandmarkPoint(LandmarkName);
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // The two messages tell "never processed" apart from "processed scan object since
                // removed from the document".
                if (Scan.ProcessedScanGUID == Guid.Empty)
                {
                    RhinoApp.WriteLine("No processed scan found. Please import and process a scan first.");
                }
                else if (processedScanGeometry == null)
                {
                    RhinoApp.WriteLine("Processed scan geometry not found, is it deleted?");
                }
                return false;
            }
        }

        /// <summary>
        /// Draws a landmark point as a rendered sphere mesh in the Rhino active document.
        /// </summary>
        /// <param name="LandmarkName">The name of the landmark to draw.</param>
        public static void DrawLandmarkPoint(string LandmarkName)
        {
            // An unrecognised name leaves pt at the origin and attr.Name unset.
            Point3d pt = new Point3d();

            ObjectAttributes attr = new ObjectAttributes();
            attr.LayerIndex = ViewManager.Layers.LandmarkObjectsLayer();
            attr.ObjectColor = ViewManager.Colors.Turqoise;
            attr.MaterialIndex = ViewManager.Materials.TurqoiseSemiTrans();
            // The Rendered override and the object-sourced material keep the semi-transparent
            // turquoise material visible whatever mode the viewport uses.
            attr.SetDisplayModeOverride(DisplayModeDescription.FindByName("Rendered"));
            attr.MaterialSource = ObjectMaterialSource.MaterialFromObject;

            if (LandmarkName == "Glabella") { attr.Name = Settings.Names.LandmarkObjectsGlabella; pt = Glabella; }
            else if (LandmarkName == "Nasion") { attr.Name = Settings.Names.LandmarkObjectsNasion; pt = Nasion; }
            else if (LandmarkName == "NasalAlaLeft") { attr.Name = Settings.Names.LandmarkObjectsNasalAlaLeft; pt = NasalAlaLeft; }
            else if (LandmarkName == "NasalAlaRight") { attr.Name = Settings.Names.LandmarkObjectsNasalAlaRight; pt = NasalAlaRight; }
            else if (LandmarkName == "Pronasale") { attr.Name = Settings.Names.LandmarkObjectsPronasale; pt = Pronasale; }
            else if (LandmarkName == "CheilionLeft") { attr.Name = Settings.Names.LandmarkObjectsCheilionLeft; pt = CheilionLeft; }
            else if (LandmarkName == "CheilionRight") { attr.Name = Settings.Names.LandmarkObjectsCheilionRight; pt = CheilionRight; }
            else if (LandmarkName == "Pogonion") { attr.Name = Settings.Names.LandmarkObjectsPogonion; pt = Pogonion; }

            // Radius 2 in model units, with 25 by 25 segments. This sphere's bounding-box centre
            // is what ReadOneLandmark reads back as the landmark.
            Mesh mesh = Mesh.CreateFromSphere(new Sphere(pt, 2), 25, 25);

            // Look for existing object in the document with the same name and replace it if found.
            ObjectEnumeratorSettings settings = new ObjectEnumeratorSettings();
            settings.NameFilter = attr.Name;
            // Locked, hidden and reference objects are included so that an existing sphere is
            // replaced rather than duplicated while it is hidden or locked.
            settings.LockedObjects = true;
            settings.NormalObjects = true;
            settings.ActiveObjects = true;
            settings.ReferenceObjects = true;
            settings.HiddenObjects = true;

            List<Guid> objectList = new List<Guid>();
            foreach (RhinoObject rhinoObj in RhinoDoc.ActiveDoc.Objects.GetObjectList(settings)) objectList.Add(rhinoObj.Id);

            if (objectList.Count > 0)
            {
                // Replace swaps the geometry only, so the existing object keeps its id, name and
                // attributes. If several objects share the name, only the first one is updated.
                RhinoDoc.ActiveDoc.Objects.Replace(objectList[0], mesh);
            }
            else if (objectList.Count == 0)
            {
                RhinoDoc.ActiveDoc.Objects.AddMesh(mesh, attr);
            }

            RhinoDoc.ActiveDoc.Views.Redraw();
        }

        /// <summary>
        /// Checks whether all landmark points have been set (not at origin).
        /// </summary>
        /// <returns>True if all landmarks are set; otherwise false.</returns>
        public static bool LandmarksComplete()
        {
            bool complete = false;

            // This is an exact comparison with the origin. A landmark genuinely picked at (0, 0,
            // 0) counts as unset, while a point that differs in any one coordinate counts as set.
            if (Glabella.CompareTo(Point3d.Origin) != 0 &&
                Nasion.CompareTo(Point3d.Origin) != 0 &&
                NasalAlaRight.CompareTo(Point3d.Origin) != 0 &&
                NasalAlaLeft.CompareTo(Point3d.Origin) != 0 &&
                Pronasale.CompareTo(Point3d.Origin) != 0 &&
                CheilionLeft.CompareTo(Point3d.Origin) != 0 &&
                CheilionRight.CompareTo(Point3d.Origin) != 0 &&
                Pogonion.CompareTo(Point3d.Origin) != 0)
            {
                complete = true;
            }

            return complete;
        }

        /// <summary>
        /// Resets all landmark point coordinates to origin and removes visible landmark objects from Rhino document.
        /// </summary>
        public static void ResetAndRemoveLandmarkPoints()
        {
            // The origin is the unset marker that LandmarksComplete checks, so after this call it
            // returns false.
            Glabella = Point3d.Origin;
            Nasion = Point3d.Origin;
            NasalAlaLeft = Point3d.Origin;
            NasalAlaRight = Point3d.Origin;
            Pronasale = Point3d.Origin;
            CheilionLeft = Point3d.Origin;
            CheilionRight = Point3d.Origin;
            Pogonion = Point3d.Origin;

            List<Guid> objectList = new List<Guid>();

            List<string> namesToSearchFor = new List<string>() {
                Settings.Names.LandmarkObjectsGlabella,
                Settings.Names.LandmarkObjectsNasalAlaLeft,
                Settings.Names.LandmarkObjectsNasalAlaRight,
                Settings.Names.LandmarkObjectsNasion,
                Settings.Names.LandmarkObjectsPronasale,
                Settings.Names.LandmarkObjectsCheilionLeft,
                Settings.Names.LandmarkObjectsCheilionRight,
                Settings.Names.LandmarkObjectsPogonion };

            foreach (string n in namesToSearchFor)
            {
                // Hidden, locked and reference objects are searched too. Only meshes carrying a
                // landmark name are deleted, so other object types sharing a name are kept.
                ObjectEnumeratorSettings settings = new ObjectEnumeratorSettings();
                settings.LockedObjects = true;
                settings.NormalObjects = true;
                settings.ActiveObjects = true;
                settings.ReferenceObjects = true;
                settings.HiddenObjects = true;
                settings.ObjectTypeFilter = ObjectType.Mesh;
                settings.NameFilter = n;

                foreach (RhinoObject rhinoObj in RhinoDoc.ActiveDoc.Objects.GetObjectList(settings))
                {
                    RhinoDoc.ActiveDoc.Objects.Delete(rhinoObj);
                }
            }
        }

        /// <summary>
        /// Hides the landmark points layer in the Rhino document.
        /// </summary>
        public static void HideLandmarkPoints()
        {
            // If no layer by that name exists, nothing is changed.
            Layer layer = RhinoDoc.ActiveDoc.Layers.FindName(Settings.Names.LandmarksObjectsLayerName, 0);
            if (layer != null)
            {
                layer.IsVisible = false;
            }
        }

        #endregion

        #region INotifyPropertyChanged Implementation

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Triggers the PropertyChanged event for a specific property.
        /// </summary>
        /// <param name="property">Name of the property that has changed.</param>
        private void OnPropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        #endregion
    }
}
