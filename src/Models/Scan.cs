/*
 * Tracks which Rhino mesh in the active document is the raw scan and which is its quad-remeshed
 * copy, holding both as static GUIDs that every caller shares. ReadScanIDFromFile recovers these
 * ids from object names, and SetScanDisplayMode styles the source scan once its id is known.
 * ProcessScan handles an unprocessed file: it stops on an empty or already-named file, lets
 * RemoveNoiseFromFile keep only the mesh with the largest bounding box when there are several,
 * then has QuadRemeshScan hide and rename that source and add a named remeshed copy. The names
 * written by QuadRemeshScan are what ReadScanIDFromFile and the already-processed check look for
 * later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;
using Rhino.Collections;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino;
using Child_Respiratory_Mask_Configurator.ViewModels;
using System.Windows.Forms;

using System.ComponentModel;
using System.IO;
using Path = System.IO.Path;

namespace Child_Respiratory_Mask_Configurator.Models
{
    /// <summary>
    /// The scan ids are static, so every Scan instance and every static method here reads and
    /// writes the same pair.
    /// </summary>
    public class Scan : INotifyPropertyChanged
    {
        //Rhino objects are strored in a App scope with a guid id

        static private Guid _sourceScanId;
        static private Guid _processedScanId;

        public static Guid SourceScanGUID { get => _sourceScanId; set => _sourceScanId = value; }
        public static Guid ProcessedScanGUID { get => _processedScanId; set => _processedScanId = value; }


        public Scan()
        {

        }
        public static void ReadScanIDFromFile()
        {
            if (RhinoDoc.ActiveDoc != null) //For some reason this is needed only from this class.
            {

                ObjectEnumeratorSettings enSettings = new ObjectEnumeratorSettings(); //Get settings object for the enumerator
                //Get the subsettings for the filter
                enSettings.LockedObjects = true;
                enSettings.NormalObjects = true;
                enSettings.ActiveObjects = true;
                enSettings.ReferenceObjects = true;
                enSettings.HiddenObjects = true;
                enSettings.ObjectTypeFilter = ObjectType.Mesh; //Let's only filter meshes
                enSettings.NameFilter = Settings.Names.ScanSourceObjectName; //Limit to the name specified in the settings controller
                List<Guid> SourceScanIDList = new List<Guid>();
                // Resetting first means that when no match, or more than one, is found, the id
                // stays Empty instead of keeping an id from the previously open document.
                SourceScanGUID = ProcessedScanGUID = Guid.Empty; //Ids of an earlier document don't hold in this one

                foreach (RhinoObject obj in RhinoDoc.ActiveDoc.Objects.GetObjectList(enSettings))
                {
                    SourceScanIDList.Add(obj.Id); //Add the guild to a list - hopefully only one
                }

                // Only a single match is accepted; two meshes carrying the source name leave
                // SourceScanGUID Empty.
                if (SourceScanIDList.Count == 1)
                {
                    SourceScanGUID = SourceScanIDList[0];
                }

                //See if there's a processedscan
                enSettings.NameFilter = Settings.Names.ScanProcessedObjectName; //Limit to the name specified in the settings controller again
                // The same settings are reused with only the name filter changed, so hidden,
                // locked and reference meshes are searched for the processed scan too.
                SourceScanIDList.Clear();
                foreach (RhinoObject obj in RhinoDoc.ActiveDoc.Objects.GetObjectList(enSettings))
                {
                    SourceScanIDList.Add(obj.Id); //Add the guild to a list - hopefully only one
                }

                if (SourceScanIDList.Count == 1)
                {
                    ProcessedScanGUID = SourceScanIDList[0];
                }
            }
        }

        public static void SetScanDisplayMode()
        {
            // Nothing happens until a source id is known; an id whose object has since been
            // deleted is reported on the command line.
            if ((RhinoDoc.ActiveDoc != null) && (SourceScanGUID != Guid.Empty))
            {
                RhinoObject scanObject = RhinoDoc.ActiveDoc.Objects.FindId(SourceScanGUID);
                if (scanObject == null)
                {
                    Rhino.RhinoApp.WriteLine("Couldn't find Originalscan with GUID :" + SourceScanGUID.ToString());
                    return;
                }
                //Set its color in a bit
                scanObject.Attributes.LayerIndex = ViewManager.Layers.ScanObjectsLayer();
                scanObject.Attributes.ObjectColor = ViewManager.Colors.Grey;
                scanObject.Attributes.MaterialIndex = ViewManager.Materials.GreyOpaque();
                scanObject.Attributes.SetDisplayModeOverride(Rhino.Display.DisplayModeDescription.FindByName("Rendered"));
                // The material index set above is used for display only because the material
                // source is switched to the object itself.
                scanObject.Attributes.MaterialSource = ObjectMaterialSource.MaterialFromObject;

                // The attribute edits are applied to the document object only when committed.
                scanObject.CommitChanges();
            }
        }

        public static void ProcessScan()
        {
            ObjectEnumeratorSettings enSettings = new ObjectEnumeratorSettings(); //Get settings object for the enumerator
            //Get the subsettings for the filter
            enSettings.LockedObjects = true;
            enSettings.NormalObjects = true;
            enSettings.ActiveObjects = true;
            enSettings.ReferenceObjects = true;
            enSettings.HiddenObjects = true;
            enSettings.ObjectTypeFilter = ObjectType.Mesh; //Let's only filter meshes

            List<Guid> GUIDlist = new List<Guid>();
            List<Mesh> meshList = new List<Mesh>();
            List<RhinoObject> rObjectList = new List<RhinoObject>();
            List<string> fileNameList = new List<string>();

            // Each mesh object's render meshes are appended into one Mesh per object, and names
            // are collected so the configurator's own names can be detected below.
            foreach (RhinoObject obj in RhinoDoc.ActiveDoc.Objects.GetObjectList(enSettings))
            {
                GUIDlist.Add(obj.Id);
                fileNameList.Add(obj.Name);

                List<Mesh> meshObjectList = obj.GetMeshes(MeshType.Render).ToList();
                Mesh objectMesh = new Mesh();
                objectMesh.Append(meshObjectList);

                meshList.Add(objectMesh);
                rObjectList.Add(obj);
            }

           
            // The branches are checked in order: no meshes, then a file already holding a source
            // or processed name, then the mesh count.
            if (rObjectList.Count == 0)
            {
                string message = "Couldn't find a scan.";
                string caption = "Warning!";
                MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else if ((fileNameList.Contains(Settings.Names.ScanProcessedObjectName)) || (fileNameList.Contains(Settings.Names.ScanSourceObjectName)))
            {
                string message = "This file is already processed, no need to cleanup.";
                string caption = "Warning!";
                MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else if (meshList.Count > 1)
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                RemoveNoiseFromFile();
                QuadRemeshScan();
                ViewManager.Camera.ZoomToScan();
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
            else if (meshList.Count == 1)
            {
                // A single mesh is taken as the scan directly, with no noise removal.
                SourceScanGUID = GUIDlist[0];
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                QuadRemeshScan();
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
        }

        public static void RemoveNoiseFromFile()
        {
            ObjectEnumeratorSettings enSettings = new ObjectEnumeratorSettings(); //Get settings object for the enumerator
            //Get the subsettings for the filter
            enSettings.LockedObjects = true;
            enSettings.NormalObjects = true;
            enSettings.ActiveObjects = true;
            enSettings.ReferenceObjects = true;
            enSettings.HiddenObjects = true;
            enSettings.ObjectTypeFilter = ObjectType.Mesh; //Let's only filter meshes

            List<Guid> GUIDlist = new List<Guid>();
            List<Mesh> meshList = new List<Mesh>();
            List<string> fileNameList = new List<string>();

            foreach (RhinoObject obj in RhinoDoc.ActiveDoc.Objects.GetObjectList(enSettings))
            {
                GUIDlist.Add(obj.Id);
                fileNameList.Add(obj.Name);

                List<Mesh> meshObjectList = obj.GetMeshes(MeshType.Render).ToList();
                Mesh objectMesh = new Mesh();
                objectMesh.Append(meshObjectList);

                meshList.Add(objectMesh);
            }

            List<double> boxList = new List<double>();
            // Keys are (volume, index) tuples, which sort by volume and then by index, so two
            // meshes with equal box volume don't collide as duplicate keys.
            SortedList idsByVolume = new SortedList();

            if (meshList.Count > 1)
            {
                for (int i = 0; i < meshList.Count; i++) //For each of the meshes, calculate the bounding box.
                {                   
                    // The box is computed with the accurate option rather than a quick estimate.
                    BoundingBox bb = meshList[i].GetBoundingBox(true);
                    boxList.Add(bb.Volume); 
                    idsByVolume.Add((bb.Volume, i), GUIDlist[i]); //Couple the bbox volume (and index, for equal volumes) with the GUID of the object
  
                }

                //Get the biggest bounding box index, and so GUID, and select that object as the actual scan.
                SourceScanGUID = (Guid)idsByVolume.GetByIndex(idsByVolume.Count - 1); //This should be the biggest bounding box
                // The last key has the largest volume; for volumes 8, 8 and 120 the keys are
                // (8,0), (8,1), (120,2), so the 120 mesh becomes the scan and removing it leaves
                // the other two to be deleted.
                idsByVolume.RemoveAt(idsByVolume.Count - 1);

                foreach (var item in idsByVolume.GetValueList())
                {
                    RhinoObject scanObject = RhinoDoc.ActiveDoc.Objects.FindId((Guid)item);
                    RhinoDoc.ActiveDoc.Objects.Delete(scanObject);
                }

                RhinoDoc.ActiveDoc.Views.Redraw();

                // After the removal above, the remaining count equals the number of deleted
                // objects, for example 2 out of 3 meshes.
                RhinoApp.WriteLine(String.Format("Removed {0} small objects.", idsByVolume.Count));
            }
        }

        
        public static void QuadRemeshScan()
        {
            // Needs SourceScanGUID set first, by ProcessScan, RemoveNoiseFromFile or
            // ReadScanIDFromFile.
            if (SourceScanGUID != Guid.Empty)
            {
                RhinoObject scanObject = RhinoDoc.ActiveDoc.Objects.FindId(SourceScanGUID);
                if (scanObject != null)
                {
                    //Set its color in a bit
                    scanObject.Attributes.LayerIndex = ViewManager.Layers.ScanObjectsLayer();

                    // Renaming the source here is what makes ProcessScan later treat the file as
                    // processed and lets ReadScanIDFromFile find it again.
                    scanObject.Attributes.Name = Settings.Names.ScanSourceObjectName;
                    
                    // Hiding keeps the original mesh in the document but out of view, leaving the
                    // remeshed copy as the visible scan.
                    scanObject.Attributes.Mode = Rhino.DocObjects.ObjectMode.Hidden;
                    scanObject.Attributes.SetDisplayModeOverride(Rhino.Display.DisplayModeDescription.FindByName("Rendered"));
                    scanObject.CommitChanges();

                    QuadRemeshParameters param = new QuadRemeshParameters();
                    // These quad count and adaptive settings are the only parameters changed from
                    // a fresh QuadRemeshParameters before remeshing.
                    param.TargetQuadCount = 5000;
                    param.AdaptiveQuadCount = true; //I'm not sure I want this
                    param.AdaptiveSize = 75; //Default val
                    // The cast relies on the source being a mesh object, which the mesh type
                    // filter used to find it ensures.
                    Mesh originalMesh = (Mesh)scanObject.Geometry;
                    Mesh remeshed = originalMesh.QuadRemesh(param);

                    ObjectAttributes atts = new ObjectAttributes();
                    atts.Name = Settings.Names.ScanProcessedObjectName;
                    atts.SetDisplayModeOverride(Rhino.Display.DisplayModeDescription.FindByName("Rendered"));

                    atts.LayerIndex = ViewManager.Layers.ScanObjectsLayer();
                    // AddMesh returns the id of the new object, which becomes the processed scan
                    // id shared with the rest of the program.
                    ProcessedScanGUID = RhinoDoc.ActiveDoc.Objects.AddMesh(remeshed, atts);
                }
                else
                {
                    Rhino.RhinoApp.WriteLine("Couldn't find Originalscan with GUID :" + SourceScanGUID.ToString());
                }
            }
            else
            {
                Rhino.RhinoApp.WriteLine("Tried to QuadRemesh without SourceScan?");
            }
        }
        

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given property name when at least one handler is
        /// attached.
        /// </summary>
        private void OnPropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

    }
}
