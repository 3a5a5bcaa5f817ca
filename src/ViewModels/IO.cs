/*
 * Exposes static helpers that run Rhino's own _Open and _Save commands, passing false so the
 * script is not echoed.
 */
using Rhino;

namespace Child_Respiratory_Mask_Configurator.ViewModels
{
    class IO
    {
        #region Open Scan File
        public static void OpenScan()
        {
            RhinoApp.RunScript("_Open", false);
        }
        #endregion Open Scan File - End

        #region Quick Save
        public static void Save()
        {
            RhinoApp.RunScript("_Save", false);
        }
        #endregion Quick Save - End
    }
}
