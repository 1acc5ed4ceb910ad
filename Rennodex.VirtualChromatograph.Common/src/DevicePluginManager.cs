using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using Rennodex.Converter.Logger;
using Rennodex.VirtualChromatograph.Common.Interfaces;

namespace Rennodex.VirtualChromatograph.Common
{
    /// <summary>
    /// The module plugins of the virtual chromatograph: the ILcDevicePlugin exports (MEF) of the
    /// Rennodex.VirtualChromatograph.*.dll assemblies in the program's folder.
    /// </summary>
    public class DevicePluginManager
    {
        private const string PluginFilesPattern = "Rennodex.VirtualChromatograph.*.dll";

        private static readonly Lazy<DevicePluginManager> _instance = new Lazy<DevicePluginManager>(() => new DevicePluginManager());

        public static DevicePluginManager Instance => _instance.Value;

        [ImportMany(typeof(ILcDevicePlugin), AllowRecomposition = true)]
        private IEnumerable<ILcDevicePlugin> _plugins = Enumerable.Empty<ILcDevicePlugin>();

        private DevicePluginManager()
        {
            var catalog = new AggregateCatalog();
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, PluginFilesPattern))
            {
                try
                {
                    var assemblyCatalog = new AssemblyCatalog(file);
                    // Touching the parts loads the types, so a broken assembly is skipped here.
                    var _ = assemblyCatalog.Parts.Count();
                    catalog.Catalogs.Add(assemblyCatalog);
                }
                catch (Exception exception)
                {
                    EventsLogger.Error(this, exception, "Plugins of {0} could not be read", file);
                }
            }
            try
            {
                new CompositionContainer(catalog).ComposeParts(this);
            }
            catch (Exception exception)
            {
                EventsLogger.Error(this, exception, "{A1C2E3F4-5B6D-4E7F-8091-A2B3C4D5E6F7}");
            }
        }

        public IEnumerable<ILcDevicePlugin> Plugins => _plugins;

        /// <summary>
        /// The plugin with this id, or null.
        /// </summary>
        public ILcDevicePlugin GetPluginById(string id) => _plugins.FirstOrDefault(p => p.Id == id);
    }
}
