using System;
using System.IO;
using Child_Respiratory_Mask_Configurator;
using Child_Respiratory_Mask_Configurator.Models;
using Rhino.PlugIns;
using Xunit;

namespace Child_Respiratory_Mask_Configurator.Tests
{
    public class PlugInTests
    {
        [Fact]
        public void LoadingRunsOnLoadAndRegistersThePlugIn()
        {
            Host.Load();
            var id = PlugIn.IdFromName("Child Respiratory Mask Configurator");
            Assert.NotEqual(Guid.Empty, id);
        }
    }

    static class Host
    {
        static bool loaded;
        public static void Load()
        {
            if (!loaded) loaded = PlugIn.LoadPlugIn(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Child_Respiratory_Mask_Configurator.rhp"), out _);
        }
    }
}
