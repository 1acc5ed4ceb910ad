/*
 * Exposes the loader to the panel's plugin system and keeps one ASLoaderDevice shared by all
 * Plugin instances through a static field. GetInstrument creates the device on its first call,
 * raises OnInstrumentCreated once, and returns the device's Instrument; DeviceInstance is null
 * before that. The default connection parameters set only port 4001.
 */
using Rennodex.Analytic31.CommonClasses;
using Rennodex.Panel.Common;
using Rennodex.Panel.Plugin.Common;
using Rennodex.PeripheryPlugin.Common;
using System;
using System.Collections.Generic;

namespace Rennodex.Periphery.ASLoader
{
    public class Plugin : IPlugin, IDevicePlugin, IPluginInfo, IPluginMetadata
    {
        public const string ID = "Rennodex.Periphery.ASLoader";
        static ASLoaderDevice _deviceInstance;
        public Plugin()
        {
            PeripheryLog.Init();
            StaticLog.LogInfo("Rennodex.Periphery.ASLoader has been created!");
        }

        public string DefaultConnectionParameters => new ConnectionParameters() { Port = 4001 }.Serialize();
        public string Name => Properties.Resources.Name;
        public string Id => ID;
        public string PluginIcon { get; set; }
        public string PluginSvg { get; set; }

        /// <summary>
        /// Returns an array holding one element, the default ConnectionType value.
        /// </summary>
        public IEnumerable<ConnectionType> SupportedConnectionTypes => new ConnectionType[1];

        public DeviceType DeviceType => DeviceType.ASLoader;
        public InstrumentCategory InstrumentCategory => InstrumentCategory.Loader;

        public IInstrument GetInstrument()
        {
            CreateDevice();
            return _deviceInstance.Instrument;
        }

        public static ASLoaderDevice DeviceInstance => _deviceInstance;
        private void CreateDevice()
        {
            // Only the first call creates the device; later calls reuse it and raise no event.
            if (_deviceInstance == null)
            {
                _deviceInstance = new ASLoaderDevice();
                OnInstrumentCreated?.Invoke();
            }
        }

        public static event Action OnInstrumentCreated;
    }
}
