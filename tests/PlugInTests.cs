/*
 * Tests plug-in loading and settings: loading again through PlugIn.LoadPlugIn must succeed, reset
 * the three cushion values and register the plug-in under its name and assembly path, and
 * SaveSettings2 must store the three slider values in the plug-in's settings.
 */
using System;
using System.IO;
using Child_Respiratory_Mask_Configurator.Models;
using Rhino.PlugIns;
using Xunit;

namespace Child_Respiratory_Mask_Configurator.Tests
{
    public class PlugInTests
    {
        public PlugInTests() { Host.Start(); }

        [Fact]
        public void LoadingRunsOnLoadAndRegistersThePlugIn()
        {
            // All three are set to 9 so that the reset to 2, 3 and 0 on loading is visible.
            Cushion.ExtrusionThickness = Cushion.FaceFlangeThickness = Cushion.FaceFlangeAngle = 9;

            Assert.True(PlugIn.LoadPlugIn(Host.PlugInPath, out Guid id));

            Assert.Equal((2.0, 3.0, 0.0), (Cushion.ExtrusionThickness, Cushion.FaceFlangeThickness, Cushion.FaceFlangeAngle));
            Assert.Equal(id, PlugIn.IdFromName("Child Respiratory Mask Configurator"));
            var plugIn = PlugIn.Find(id);
            Assert.IsAssignableFrom<ChildRespiratoryMaskConfiguratorPlugIn>(plugIn);
            Assert.Equal(Path.GetFullPath(Host.PlugInPath), plugIn.Assembly.Location);
        }

        [Fact]
        public void SlidersKeepTheCushionValuesInTheSettings()
        {
            Cushion.ExtrusionThickness = 1.5;
            Cushion.FaceFlangeThickness = 2.5;
            Cushion.FaceFlangeAngle = 12.5;
            var plugIn = (ChildRespiratoryMaskConfiguratorPlugIn)PlugIn.Find(PlugIn.IdFromName("Child Respiratory Mask Configurator"));

            // The values set above must reach the settings under their own names.
            plugIn.SaveSettings2();

            Assert.True(plugIn.Settings.TryGetDouble("ExtrusionThickness", out double extrusion));
            Assert.True(plugIn.Settings.TryGetDouble("FaceFlangeThickness", out double thickness));
            Assert.True(plugIn.Settings.TryGetDouble("FaceFlangeAngle", out double angle));
            Assert.Equal((1.5, 2.5, 12.5), (extrusion, thickness, angle));
        }
    }
}
