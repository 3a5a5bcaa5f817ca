/*
 * Static helpers that prepare whichever document is active for the plug-in. They find or create
 * named layers, hold shared colours, add document materials, and wrap two command scripts for
 * zooming and display mode. Layer helpers return a layer index and material helpers return a
 * material index, for callers to assign to objects. Transformations.AlignScan calls
 * Camera.ZoomToScan after moving the scan.
 */
using Rhino;
using System.Drawing;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Commands;
using Rhino.Geometry;
using System.Windows.Media.Animation;
using System.Security.Cryptography;
using System;

namespace Child_Respiratory_Mask_Configurator.ViewModels
{
  public class ViewManager
  {
    /// <summary>
    /// Each layer method searches the layer table by name from index 0 and returns that layer's
    /// index when it finds one. Otherwise it builds a visible, unlocked layer with the name and a
    /// colour, and returns the index from Add. Repeated calls therefore reuse one layer instead of
    /// adding duplicates, as long as the name in Settings.Names stays the same.
    /// </summary>
    public class Layers
    {
      #region Create Layers

      // CREATE LAYERS METHODS

      /// <summary>
      /// Create Landmark Objects Layer
      /// </summary>
      public static int LandmarkObjectsLayer()
      {
        if (RhinoDoc.ActiveDoc.Layers.FindName(Child_Respiratory_Mask_Configurator.ViewModels.Settings.Names.LandmarksObjectsLayerName, 0) != null)
        {
          return RhinoDoc.ActiveDoc.Layers.FindName(Child_Respiratory_Mask_Configurator.ViewModels.Settings.Names.LandmarksObjectsLayerName, 0).Index;
        }
        else
        {
          // The layer is fully configured before Add, so it enters the table with its name,
          // visibility, lock state and colour.
          Rhino.DocObjects.Layer layer = new Rhino.DocObjects.Layer();
          layer.Name = Child_Respiratory_Mask_Configurator.ViewModels.Settings.Names.LandmarksObjectsLayerName;
          layer.IsVisible = true;
          layer.IsLocked = false;
          // The colour is read from the shared static field when the layer is created. Reassigning
          // that field later changes only layers created afterwards.
          layer.Color = ViewManager.Colors.Turqoise;
   

          return RhinoDoc.ActiveDoc.Layers.Add(layer);
        }
      }

      /// <summary>
      /// Create Scan Object Layer
      /// </summary>
      public static int ScanObjectsLayer()
      {
        if (RhinoDoc.ActiveDoc.Layers.FindName(Child_Respiratory_Mask_Configurator.ViewModels.Settings.Names.ScanObjectsLayerName, 0) != null)
        {
          return RhinoDoc.ActiveDoc.Layers.FindName(Child_Respiratory_Mask_Configurator.ViewModels.Settings.Names.ScanObjectsLayerName, 0).Index;
        }
        else
        {
          Rhino.DocObjects.Layer layer = new Rhino.DocObjects.Layer();
          layer.Name = Child_Respiratory_Mask_Configurator.ViewModels.Settings.Names.ScanObjectsLayerName;
          layer.IsVisible = true;
          layer.IsLocked = false;
          layer.Color = ViewManager.Colors.Grey;


          return RhinoDoc.ActiveDoc.Layers.Add(layer);
        }
      }

      /// <summary>
      /// Create Curve Preview Layer
      /// </summary>
      public static int CurvePreviewLayer()
      {
        if (RhinoDoc.ActiveDoc.Layers.FindName(Child_Respiratory_Mask_Configurator.ViewModels.Settings.Names.CurvePreviewLayerName, 0) != null)
        {
          return RhinoDoc.ActiveDoc.Layers.FindName(Child_Respiratory_Mask_Configurator.ViewModels.Settings.Names.CurvePreviewLayerName, 0).Index;
        }
        else
        {
          Rhino.DocObjects.Layer layer = new Rhino.DocObjects.Layer();
          layer.Name = Child_Respiratory_Mask_Configurator.ViewModels.Settings.Names.CurvePreviewLayerName;
          layer.IsVisible = true;
          layer.IsLocked = false;
          layer.Color = ViewManager.Colors.OffBlack;


          return RhinoDoc.ActiveDoc.Layers.Add(layer);
        }
      }

      /// <summary>
      /// Create Cushion Layer
      /// </summary>
      public static int CushionLayer()
      {
        if (RhinoDoc.ActiveDoc.Layers.FindName(Child_Respiratory_Mask_Configurator.ViewModels.Settings.Names.CushionLayerName, 0) != null)
        {
          return RhinoDoc.ActiveDoc.Layers.FindName(Child_Respiratory_Mask_Configurator.ViewModels.Settings.Names.CushionLayerName, 0).Index;
        }
        else
        {
          Rhino.DocObjects.Layer layer = new Rhino.DocObjects.Layer();
          layer.Name = Child_Respiratory_Mask_Configurator.ViewModels.Settings.Names.CushionLayerName;
          layer.IsVisible = true;
          layer.IsLocked = false;
          // The cushion and debug layers use plain black instead of a Colors field.
          layer.Color = System.Drawing.Color.Black;


          return RhinoDoc.ActiveDoc.Layers.Add(layer);
        }
      }

      /// <summary>
      /// Create Debug Layer
      /// </summary>
      public static int DebugLayer()
      {
        if (RhinoDoc.ActiveDoc.Layers.FindName(Child_Respiratory_Mask_Configurator.ViewModels.Settings.Names.DebugLayerName, 0) != null)
        {
          return RhinoDoc.ActiveDoc.Layers.FindName(Child_Respiratory_Mask_Configurator.ViewModels.Settings.Names.DebugLayerName, 0).Index;
        }
        else
        {
          Rhino.DocObjects.Layer layer = new Rhino.DocObjects.Layer();
          layer.Name = Child_Respiratory_Mask_Configurator.ViewModels.Settings.Names.DebugLayerName;
          layer.IsVisible = true;
          layer.IsLocked = false;
          layer.Color = System.Drawing.Color.Black;


          return RhinoDoc.ActiveDoc.Layers.Add(layer);
        }
      }
      #endregion Create Layers - End
    }

    /// <summary>
    /// These are public static fields, not constants, so any code that reassigns one changes the
    /// colour used by every later layer or material creation.
    /// </summary>
    public class Colors
    {
      public Colors()
      {

      }
      public static System.Drawing.Color Turqoise = System.Drawing.Color.FromArgb(6, 118, 141);
      public static System.Drawing.Color Grey = System.Drawing.Color.FromArgb(180, 180, 180);
      public static System.Drawing.Color OffBlack = System.Drawing.Color.FromArgb(25, 25, 25);
    }

    /// <summary>
    /// These helpers add a new material on every call and never search for an existing name.
    /// Calling one twice leaves two materials with the same name, and each call returns the new
    /// material's index.
    /// </summary>
    public class Materials
    {
      #region Create Materials
      // Create Materials 

      /// <summary>
      /// Create Turqoise semi transparent material.
      /// </summary>
      public static int TurqoiseSemiTrans()
      {
        var materialTurqoise = RhinoDoc.ActiveDoc.Materials.Add(); // Turqoise 
        // Add gives the index of a fresh default material, which is fetched from the table here,
        // edited, and written back.
        Rhino.DocObjects.Material TurqoiseSemiTrans = RhinoDoc.ActiveDoc.Materials[materialTurqoise];
        TurqoiseSemiTrans.Name = "CRMC_Plugin_TurqoiseSemiTrans";
        TurqoiseSemiTrans.DiffuseColor = ViewManager.Colors.Turqoise;
        // Transparency runs from 0 for opaque to 1 for fully clear, so 0.30 keeps the material
        // mostly opaque.
        TurqoiseSemiTrans.Transparency = 0.30;
        // Edits to the fetched material reach the document's material table only through
        // CommitChanges. Without it, the name, colour and transparency set above would not be
        // stored.
        TurqoiseSemiTrans.CommitChanges();
        return materialTurqoise;
      }

      /// <summary>
      /// Create Grey opaque material.
      /// </summary>
      public static int GreyOpaque()
      {
        var materialGrey = RhinoDoc.ActiveDoc.Materials.Add(); // Grey
        Rhino.DocObjects.Material GreyOpaque = RhinoDoc.ActiveDoc.Materials[materialGrey];
        GreyOpaque.Name = "CRMC_Plugin_GreyOpaque";
        GreyOpaque.DiffuseColor = ViewManager.Colors.Grey;
        // Transparency is left at its default here.
        GreyOpaque.CommitChanges();
        return materialGrey;
      }

      #endregion Create Materials - End
    }

    public class Camera
    {
      public static void ZoomToScan()
      {
        // This zooms every viewport to the extents of all objects, not only the scan; false stops
        // the script from being echoed.
        Rhino.RhinoApp.RunScript("_Zoom _All _Extents", false);
      }
    }

    public class RenderMode
    {
      public static void SetRenderedMode()
      {
        // Switches every viewport to Rendered, the mode in which the material colours and
        // transparency above are shown.
        Rhino.RhinoApp.RunScript("_SetDisplayMode _Viewport=All _Mode=Rendered", false);
      }
    }
  }
}
