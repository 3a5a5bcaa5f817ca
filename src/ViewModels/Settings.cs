/*
 * Defines the fixed names given to the plug-in's layers and objects, kept as public static string
 * fields on the nested Names class so other code can read them without creating an instance. The
 * landmark, scan, curve, cushion and debug names are grouped by the layer they sit beside. The
 * nested Colors, Layers and Materials classes hold nothing beyond empty constructors.
 */
using System.Windows.Media;
using Rhino;
using Rhino.Geometry;
using Rhino.Runtime;
using Rhino.DocObjects;
using Rhino.UI;
using System.Windows;
using System.Text.Json;
using Rhino.Display;
using Rhino.Collections;
using System.Runtime.ExceptionServices;



namespace Child_Respiratory_Mask_Configurator.ViewModels
{
  #region Variables

    public class Settings
    {
      public class Names
      {
        // LayerNames
        public static string LandmarksObjectsLayerName = "CRMC_Plugin_Landmarks";
        /// <summary>
        /// Each facial landmark gets its own distinct object name.
        /// </summary>
        public static string LandmarkObjectsGlabella = "CMRC_Plugin_Landmark_Glabella";
        public static string LandmarkObjectsNasion = "CMRC_Plugin_Landmark_Nasion";
        public static string LandmarkObjectsNasalAlaLeft = "CMRC_Plugin_Landmark_NasalAlaLeft";
        public static string LandmarkObjectsNasalAlaRight = "CMRC_Plugin_Landmark_NasalAlaRight";
        public static string LandmarkObjectsPronasale = "CMRC_Plugin_Landmark_Pronasale";
        public static string LandmarkObjectsCheilionLeft = "CMRC_Plugin_Landmark_CheilionLeft";
        public static string LandmarkObjectsCheilionRight = "CMRC_Plugin_Landmark_CheilionRight";
        public static string LandmarkObjectsPogonion = "CMRC_Plugin_Landmark_Pogonion";


        public static string ScanObjectsLayerName = "CRMC_Plugin_ScanObjects";
        /// <summary>
        /// Separate names keep the scan as opened apart from its processed version.
        /// </summary>
        public static string ScanSourceObjectName = "CRMC_Plugin_ScanOriginal";
        public static string ScanProcessedObjectName = "CRMC_Plugin_ScanProcessed";

        public static string CurvePreviewLayerName = "CMRC_Plugin_CurvePreview";
        public static string CurveBaseCurveName = "CMRC_Plugin_BaseCurve";
        public static string CurveInsideSupportFlangeName = "CMRC_Plugin_InsideCurve";

        public static string CushionLayerName = "CMRC_Plugin_Cushion";
        public static string CushionObjectName = "CMRC_Plugin_CustomCushion";
        public static string DebugLayerName = "CMRC_Plugin_Debug";

        /// <summary>
        /// The fields are static, so a Names instance carries no state of its own.
        /// </summary>
        public Names()
        {

        }
      }

      public class Colors
      {
        public Colors()
        {


        }


      }
      public class Layers
      {
        public Layers()
        {

        }
      }
      public class Materials
      {
        public Materials()
        {

        }
      }

    }

  #endregion Variables - End

}
