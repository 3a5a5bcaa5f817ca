using System.ComponentModel;
using System.Linq;
using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;
using Child_Respiratory_Mask_Configurator.ViewModels;

namespace Child_Respiratory_Mask_Configurator.Models
{
    /// <summary>
    /// Calculates and stores the 2D outline dimensions (width and height) of the processed face scan,
    /// based on landmark points.
    /// </summary>
    public class Measurements : INotifyPropertyChanged
    {
        #region Private fields

        /// <summary>
        /// Static, so all instances and callers share one pair of values, holding the last result
        /// computed while the landmarks were complete.
        /// </summary>
        private static double height;
        private static double width;

        #endregion

        #region Public Static Properties

        /// <summary>
        /// The total height of the outline in millimeters.
        /// Calculated from Nasion to Pogonion.
        /// </summary>
        public static double Height
        {
            get { return height; }
            set { height = value; }
        }

        /// <summary>
        /// The total width of the outline in millimeters.
        /// Calculated from Cheilion Left to Cheilion Right.
        /// </summary>
        public static double Width
        {
            get { return width; }
            set { width = value; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Calculates the width of the 2D point-based outline of the face scan.
        /// Uses the distance between Cheilion landmark points.
        /// </summary>
        /// <returns>Width in millimeters or 0 if landmarks are incomplete.</returns>
        public static double CalcWidth()
        {
            // This local shadows the static field, which is written only through the Width
            // property below.
            double width = 0;

            // The check covers the whole landmark set, not just the two points used. When it
            // fails, 0 is returned and Width keeps its previous value, so reading Width afterwards
            // can give an older measurement.
            if (Landmarks.LandmarksComplete())
            {
                width = Landmarks.CheilionLeft.DistanceTo(Landmarks.CheilionRight);
                Width = width; // Store the calculated width in the Width property
            }
            return width;
        }

        /// <summary>
        /// Calculates the height of the 2D point-based outline of the face scan.
        /// Uses the distance between Nasion and Pogonion landmark points.
        /// </summary>
        /// <returns>Height in millimeters or 0 if landmarks are incomplete.</returns>
        public static double CalcHeight()
        {
            double height = 0;

            // Same rule as CalcWidth: incomplete landmarks return 0 and leave Height unchanged.
            if (Landmarks.LandmarksComplete())
            {
                height = Landmarks.Nasion.DistanceTo(Landmarks.Pogonion);
                Height = height; // Store the calculated height in the Height property
            }
            return height;
        }

        #endregion

        #region INotifyPropertyChanged Implementation

        /// <summary>
        /// Triggers the PropertyChanged event for a specific property.
        /// </summary>
        /// <param name="property">Name of the property that has changed.</param>
        private void OnPropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
