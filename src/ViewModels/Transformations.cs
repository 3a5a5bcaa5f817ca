/*
 * Re-poses a face scan and its eight facial landmarks into a fixed frame. AlignScan builds four
 * transforms from the landmark positions and applies each one, in the same order, to both the scan
 * object in the active document and local copies of the landmarks, so the points stay on the scan.
 * The copies are then written back to Models.Landmarks, the markers are redrawn and the view is
 * zoomed.
 */
using System;
using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;

namespace Child_Respiratory_Mask_Configurator.ViewModels
{
  public class Transformations
  {
    #region Align Scan
    public static void AlignScan()
    {
            // Without every landmark the vectors below would come from unset points, and an empty
            // processed scan id leaves nothing to move, so only a message is written in either
            // case.
            if(Models.Landmarks.LandmarksComplete() && Models.Scan.ProcessedScanGUID != System.Guid.Empty)
            {
                // Create vectors based on landmarks
                Vector3d nasionToOrigin = new Vector3d(Models.Landmarks.Nasion);
                // This width vector runs from the right cheilion to the left one and is later
                // turned onto +X, which puts the left cheilion on the positive X side.
                Vector3d cheilionWidth = new Vector3d((Models.Landmarks.CheilionLeft.X - Models.Landmarks.CheilionRight.X), (Models.Landmarks.CheilionLeft.Y - Models.Landmarks.CheilionRight.Y), (Models.Landmarks.CheilionLeft.Z - Models.Landmarks.CheilionRight.Z));
                // This height vector runs from pogonion to glabella and is later turned onto +Z.
                Vector3d pogonionGlabellaHeight = new Vector3d((Models.Landmarks.Glabella.X - Models.Landmarks.Pogonion.X), (Models.Landmarks.Glabella.Y - Models.Landmarks.Pogonion.Y), (Models.Landmarks.Glabella.Z - Models.Landmarks.Pogonion.Z));

                // Create copies of landmark points for transformation
                Point3d nasionCopy = Models.Landmarks.Nasion;
                Point3d glabellaCopy = Models.Landmarks.Glabella;
                Point3d cheilionRightCopy = Models.Landmarks.CheilionRight;
                Point3d cheilionLeftCopy = Models.Landmarks.CheilionLeft;
                Point3d nasalAlaRightCopy = Models.Landmarks.NasalAlaRight;
                Point3d nasalAlaLeftCopy = Models.Landmarks.NasalAlaLeft;
                Point3d pogonionCopy = Models.Landmarks.Pogonion;
                Point3d pronasaleCopy = Models.Landmarks.Pronasale;

                // Move Face model and landmark copys to the origin
                Transform trans1 = Transform.Translation(-nasionToOrigin);
                // Translating by the negated nasion moves the nasion to the origin, which is the
                // pivot for both rotations. For example, a nasion at (10, -4, 30) shifts
                // everything by (-10, 4, -30). Point3d is a struct, so Models.Landmarks stays
                // unchanged until the write-back below.
                nasionCopy.Transform(trans1);
                glabellaCopy.Transform(trans1);
                cheilionLeftCopy.Transform(trans1);
                cheilionRightCopy.Transform(trans1);
                pogonionCopy.Transform(trans1);
                pronasaleCopy.Transform(trans1);
                nasalAlaLeftCopy.Transform(trans1);
                nasalAlaRightCopy.Transform(trans1);
                RhinoDoc.ActiveDoc.Objects.Transform(Models.Scan.ProcessedScanGUID, trans1, true);

                // Rotate Face model and landmark copys to be straight
                Transform trans2 = Transform.Rotation(cheilionWidth, Vector3d.XAxis, Point3d.Origin);
                // The height vector is rotated along with the scan so that trans3 is built from
                // its direction after this first rotation.
                pogonionGlabellaHeight.Transform(trans2);
                nasionCopy.Transform(trans2);
                glabellaCopy.Transform(trans2);
                cheilionLeftCopy.Transform(trans2);
                cheilionRightCopy.Transform(trans2);
                pogonionCopy.Transform(trans2);
                pronasaleCopy.Transform(trans2);
                nasalAlaLeftCopy.Transform(trans2);
                nasalAlaRightCopy.Transform(trans2);
                RhinoDoc.ActiveDoc.Objects.Transform(Models.Scan.ProcessedScanGUID, trans2, true);

                // Transform.Rotation turns the first direction onto the second about an axis
                // perpendicular to both. The width axis therefore stays on X only if the height
                // vector is already perpendicular to X at this point.
                Transform trans3 = Transform.Rotation(pogonionGlabellaHeight, Vector3d.ZAxis, Point3d.Origin);
                pogonionGlabellaHeight.Transform(trans3);
                nasionCopy.Transform(trans3);
                glabellaCopy.Transform(trans3);
                cheilionLeftCopy.Transform(trans3);
                cheilionRightCopy.Transform(trans3);
                pogonionCopy.Transform(trans3);
                pronasaleCopy.Transform(trans3);
                nasalAlaLeftCopy.Transform(trans3);
                nasalAlaRightCopy.Transform(trans3);
                RhinoDoc.ActiveDoc.Objects.Transform(Models.Scan.ProcessedScanGUID, trans3, true);

                // Move Pronasale to the Mid-sagittal plane
                Transform trans4 = Transform.Translation(0, -pronasaleCopy.Y, 0);
                // The scan and points move along Y only, by the rotated pronasale's Y value. For
                // example, Y = 2.5 shifts everything by -2.5, so the pronasale lies on Y = 0 and
                // the nasion leaves the origin by the same amount.
                nasionCopy.Transform(trans4);
                glabellaCopy.Transform(trans4);
                cheilionLeftCopy.Transform(trans4);
                cheilionRightCopy.Transform(trans4);
                pogonionCopy.Transform(trans4);
                pronasaleCopy.Transform(trans4);
                nasalAlaLeftCopy.Transform(trans4);
                nasalAlaRightCopy.Transform(trans4);
                RhinoDoc.ActiveDoc.Objects.Transform(Models.Scan.ProcessedScanGUID, trans4, true);

                // Update landmark positions
                Models.Landmarks.Nasion = nasionCopy;
                Models.Landmarks.Glabella = glabellaCopy;
                Models.Landmarks.CheilionLeft = cheilionLeftCopy;
                Models.Landmarks.CheilionRight = cheilionRightCopy;
                Models.Landmarks.Pogonion = pogonionCopy;
                Models.Landmarks.Pronasale = pronasaleCopy;
                Models.Landmarks.NasalAlaRight = nasalAlaRightCopy;
                Models.Landmarks.NasalAlaLeft = nasalAlaLeftCopy;

                // The markers are redrawn only after the write-back, so they show the new
                // positions.
                Models.Landmarks.DrawLandmarkPoint("Nasion");
                Models.Landmarks.DrawLandmarkPoint("NasalAlaLeft");
                Models.Landmarks.DrawLandmarkPoint("NasalAlaRight");
                Models.Landmarks.DrawLandmarkPoint("Glabella");
                Models.Landmarks.DrawLandmarkPoint("Pronasale");
                Models.Landmarks.DrawLandmarkPoint("Pogonion");
                Models.Landmarks.DrawLandmarkPoint("CheilionLeft");
                Models.Landmarks.DrawLandmarkPoint("CheilionRight");

                ViewManager.Camera.ZoomToScan();
                RhinoDoc.ActiveDoc.Views.Redraw();
            }
            else{ RhinoApp.WriteLine("Landmarks not complete");
            }
        }
    #endregion Align Scan - End


      public Transformations()
      {

      }
  }
}
