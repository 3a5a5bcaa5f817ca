/*
 * A WPF panel whose buttons, sliders and size list pass their work to Models and ViewModels. The
 * workflow runs in this order: open the scan, clean it, place the eight landmarks, align, generate
 * face curves for a size advice, then compute and export the cushion. Opening a scan or moving any
 * landmark clears the shown advice, because the distances and the recommended size were computed
 * from them. Slider values go into static Cushion fields and are saved to the plug-in settings on
 * each change, and the constructor reads them back on every panel creation.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using Rhino;
using Rhino.Geometry;
using Rhino.Runtime;
using System.Runtime.InteropServices;
using Rhino.DocObjects;
using Rhino.UI;
using System.Windows;
using System.Text.Json;
using Child_Respiratory_Mask_Configurator.ViewModels;
using Child_Respiratory_Mask_Configurator.Models;

namespace Child_Respiratory_Mask_Configurator.Views
{
  [System.Runtime.InteropServices.Guid("4FBFC9E5-5D16-4C26-A45C-A7956FC9027C")]
    public partial class MainPanel : System.Windows.Controls.UserControl
    {

      #region Constructor and initialization
        public MainPanel()
        {
            // Order matters after the controls are built. Reference curves and names load before
            // any advice can be listed, and stored settings then override the Cushion defaults set
            // when the plug-in loads.
            InitializeComponent();
            
            // Set the initial size choice to 1
            Models.Cushion.ChosenSize = 1;

            // Load reference curves and names from models
            RefCurves.LoadRefCurvesFromFile();
            RefCurves.LoadRefNames();

            // Load settings from the file if they exist
            // Face Flange Angle, Face Flange Thickness, and Extrusion Thickness
            double faceFlangeAngle;
            // When a key is missing, for example before any slider has been moved, TryGetDouble
            // returns false and the Cushion value is left unchanged.
            if (ChildRespiratoryMaskConfiguratorPlugIn.Instance.Settings.TryGetDouble("FaceFlangeAngle", out faceFlangeAngle))
            {
                Cushion.FaceFlangeAngle = faceFlangeAngle;
            }
            // Load Face Flange Thickness from the file if it exists
            double faceFlangeThickness;
            if (ChildRespiratoryMaskConfiguratorPlugIn.Instance.Settings.TryGetDouble("FaceFlangeThickness", out faceFlangeThickness))
            {
                Cushion.FaceFlangeThickness = faceFlangeThickness;
            }
            // Load Extrusion Thickness from the file if it exists
            double extrusionThickness;
            if (ChildRespiratoryMaskConfiguratorPlugIn.Instance.Settings.TryGetDouble("ExtrusionThickness", out extrusionThickness))
            {
                Cushion.ExtrusionThickness = extrusionThickness;
            }

            // Then set the slider values from the loaded settings
            WallThicknessSliderInput.Value = Cushion.ExtrusionThickness;
            // Cushion is updated before the sliders, so the sliders start from the loaded values.
            // If setting a slider raises its change handler, that handler stores the same value
            // rounded to one decimal.
            FaceFlangeThicknessSliderInput.Value = Cushion.FaceFlangeThickness;
            FlangeAngleSliderInput.Value = Cushion.FaceFlangeAngle;

          

            RhinoApp.WriteLine("Child Respiratory Mask Configurator plugin loaded");
        }
      #endregion Constructor - End


      #region Panel Buttons 
        // OPEN FILE 
        private void OpenScanButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ViewModels.IO.OpenScan(); // Open scan file command
            // The scan id and landmarks are read only after OpenScan has run. The advice is
            // cleared last because it belongs to the previous scan.
            Models.Scan.ReadScanIDFromFile();
            Models.Landmarks.ReadLandmarksFromFile();
            SizeSelect_ResetAdvice(); // Reset Face Advice is called after new scan is open, objects need to be recreated
        }


        // CLEAN SCAN
        private void CleanScanButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Models.Scan.ProcessScan();
            // This zooms all viewports to extents, as Camera.ZoomToScan does, so the processed
            // scan is in view.
            RhinoApp.RunScript("_Zoom _All _Extents", false);
        }

        
        // SET LANDMARK BUTTONS START
        private void SetGlabellaButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Every landmark button sets one named point and then clears the advice, because the
            // shown distances and size were measured from the earlier positions.
            Models.Landmarks.SetLandmarkPoint("Glabella");
            SizeSelect_ResetAdvice();
        }

        private void SetNasionButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Models.Landmarks.SetLandmarkPoint("Nasion");
            SizeSelect_ResetAdvice();
        }

        private void SetNasalAlaLeftButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Models.Landmarks.SetLandmarkPoint("NasalAlaLeft");
            SizeSelect_ResetAdvice();

        }

        private void SetNasalAlaRightButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Models.Landmarks.SetLandmarkPoint("NasalAlaRight");
            SizeSelect_ResetAdvice();

        }

        private void SetPronasaleButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Models.Landmarks.SetLandmarkPoint("Pronasale");
            SizeSelect_ResetAdvice();
        }

        private void SetCheilionLeftButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Models.Landmarks.SetLandmarkPoint("CheilionLeft");
            SizeSelect_ResetAdvice();
        }

        private void SetCheilionRightButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Models.Landmarks.SetLandmarkPoint("CheilionRight");
            SizeSelect_ResetAdvice();

        }

        private void SetPogonionButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Models.Landmarks.SetLandmarkPoint("Pogonion");
            SizeSelect_ResetAdvice();
        }
        // SET LANDMARK BUTTONS END

        // ALIGN SCAN BUTTON
        private void AlignScanButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // When landmarks are incomplete or the scan is unprocessed, AlignScan only prints a
            // message.
            ViewModels.Transformations.AlignScan();
        }


        // FACE CURVES BUTTON
        private void FaceCurveButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Curves come first, then the advice computed from them, and then the list is filled
            // from GoodSize and AdviceSize.
            Models.Cushion.GenerateFaceCurves2();
            Models.Cushion.CalculateSizeAdvice();
            SizeSelect_SetAdvice();
        }

        //SIZE SELECT DROPDOWN CHANGED
        private void SizeSelect_DropDownClosed(object sender, EventArgs e)
        { 
            // SelectedIndex is the position within the items currently listed. It is -1 when
            // nothing is selected, such as after the list is cleared, and it is stored unchanged.
            Child_Respiratory_Mask_Configurator.Models.Cushion.ChosenSize = Size_Select_CB.SelectedIndex;
        }

        private void WallThicknessSlider_Changed(object sender, EventArgs e)
        {
           // The value is rounded to one decimal, so 2.347 becomes 2.3. All three cushion values
           // are then saved to the plug-in settings for the next panel load.
           Child_Respiratory_Mask_Configurator.Models.Cushion.ExtrusionThickness = Math.Round(WallThicknessSliderInput.Value, 1);
           ChildRespiratoryMaskConfiguratorPlugIn.Instance.SaveSettings2();
        }

        private void FaceFlangeThicknessSlider_Changed(object sender, EventArgs e)
        {
            // Same rounding and saving as the wall thickness slider.
            Child_Respiratory_Mask_Configurator.Models.Cushion.FaceFlangeThickness = Math.Round(FaceFlangeThicknessSliderInput.Value, 1);
            ChildRespiratoryMaskConfiguratorPlugIn.Instance.SaveSettings2();
        }

        private void FaceFlangeAngleSlider_Changed(object sender, EventArgs e)
        {
            Child_Respiratory_Mask_Configurator.Models.Cushion.FaceFlangeAngle = Math.Round(FlangeAngleSliderInput.Value, 1);
            ChildRespiratoryMaskConfiguratorPlugIn.Instance.SaveSettings2();
        }

      public void SizeSelect_SetAdvice()
      {
        // The list is cleared first, so when the counts differ it stays empty and the distance
        // text boxes keep their old text.
        Size_Select_CB.Items.Clear();
        
        // Names and GoodSize flags are paired by position, so they are used only when both lists
        // have the same length.
        if(RefCurves.RefNames.Count == Cushion.GoodSize.Count)
        {
          for (int i = 0; i < RefCurves.RefNames.Count; i++)
          {
              // Only sizes flagged good are listed. For example, five names with flags false,
              // true, true, false, false list just the second and third names.
              if(Cushion.GoodSize[i])
              {
                  Size_Select_CB.Items.Add(RefCurves.RefNames[i]);
              }
          }
          // AdviceSize serves both as the list index and as the chosen size.
          Size_Select_CB.SelectedIndex = Cushion.AdviceSize;
          Cushion.ChosenSize = Cushion.AdviceSize;
          // Distances are shown with one decimal, so 41.26 becomes "41.3 mm".
          CheilionWidthValTB.Text = Cushion.CheilionDistance.ToString("0.0") + " mm";
          NasalPogonionValTB.Text = Cushion.NasionPogonionDistance.ToString("0.0") + " mm";
        }
        
      }

      public void SizeSelect_ResetAdvice()
      {
          // Clears the list and both measurements but leaves Cushion.ChosenSize unchanged.
          Size_Select_CB.Items.Clear();
          CheilionWidthValTB.Text = "";
          NasalPogonionValTB.Text = "";
      }
      

      private void CalculateCushionButton_Click(object sender, System.Windows.RoutedEventArgs e)
      {
        // Uses the Cushion state at the time of the click, so size and slider changes take effect
        // on the next calculation.
        Models.Cushion.CalculateSubDCushion2();
      }

      private void ExportCushionButton_Click(object sender, System.Windows.RoutedEventArgs e)
      {
        Models.Cushion.ExportCushion();
      }


    }
    #endregion Panel Buttons - End

}
