using System;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Collections;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Geometry;
using Rhino.Runtime;
using System.Runtime.InteropServices;

namespace Child_Respiratory_Mask_Configurator
{
    public class ChildRespiratoryMaskConfiguratorPlugIn : Rhino.PlugIns.PlugIn
    {
        public ChildRespiratoryMaskConfiguratorPlugIn()
        {
            Instance = this;
            Rhino.Runtime.HostUtils.DisplayOleAlerts(false);

            Rhino.UI.Panels.RegisterPanel(this, typeof(Child_Respiratory_Mask_Configurator.Views.MainPanel), "Child Respiratory Mask Configurator", Child_Respiratory_Mask_Configurator.Properties.Resources.SimpleCMRCIcon ,Rhino.UI.PanelType.System);
   
        }

        ///<summary>Gets the only instance of the ChildRespiratoryMaskConfigurator plug-in.</summary>
        public static ChildRespiratoryMaskConfiguratorPlugIn Instance
        {
            get; private set;
        }

        // You can override methods here to change the plug-in behavior on
        // loading and shut down, add options pages to the Rhino _Option command
        // and maintain plug-in wide options in a document.

        protected override Rhino.PlugIns.LoadReturnCode OnLoad(ref string errorMessage)
        {
            Child_Respiratory_Mask_Configurator.Models.Cushion.LoadDefaults();
        
            return Rhino.PlugIns.LoadReturnCode.Success;
        }

        public void SaveSettings2()
        {
            Settings.SetDouble("ExtrusionThickness", Models.Cushion.ExtrusionThickness);
            Settings.SetDouble("FaceFlangeThickness", Models.Cushion.FaceFlangeThickness);
            Settings.SetDouble("FaceFlangeAngle", Models.Cushion.FaceFlangeAngle);
        }
    }
}




namespace Child_Respiratory_Mask_Configurator
{
    [System.Runtime.InteropServices.Guid("6F71CF05-94F9-4633-B5DF-4DF25B5408FA")]
    public class ChildRespiratoryMaskConfiguratorCommand : Rhino.Commands.Command
    {
        public ChildRespiratoryMaskConfiguratorCommand()
        {
            Instance = this;
        }

        ///<summary>The only instance of this command.</summary>
        public static ChildRespiratoryMaskConfiguratorCommand Instance
        {
            get; private set;
        }

        ///<returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName
        {
            get { return "ChildRespiratoryMaskConfigurator"; }
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            var panelId = typeof(Child_Respiratory_Mask_Configurator.Views.MainPanel).GUID;
             RhinoApp.WriteLine("trying to open panel");
            Rhino.UI.Panels.OpenPanel(panelId);
            return Result.Success;
        }
    }
}
