/*
 * MEF-exported plugin descriptor for the photodiode-array detector: it reports a fixed id, a
 * device class and a localized name from resources, and hands out a fresh Device on each GetDevice
 * call.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Rennodex.Panel.Plugin.Common;
using Rennodex.VirtualChromatograph.Common.Interfaces;
using Rennodex.VirtualChromatograph.CALNOREN.Properties;

namespace Rennodex.VirtualChromatograph.CALNOREN.PDA
{
    [Export(typeof(ILcDevicePlugin))]
    public class DevicePlugin : ILcDevicePlugin, IPluginMetadata
    {
        /// <summary>
        /// Starts as null; no member here assigns it, so AvailableConnections returns null.
        /// </summary>
        private IEnumerable<ILcConnection> _availableConnections = null;

        public string Id
        {
            get
            {
                return "OKFHPLCPhotoDiodeArrayDetector";
            }
        }

        public LcDeviceClass DeviceClass
        {
            get { return LcDeviceClass.HplcPhotoDiodeArrayDetector; }
        }

        public string Name
        {
            get { return Resources.PDA_Device_Name; }
        }

        public ILcRemoteDevice GetDevice()
        {
            // Each call returns a new instance, so callers share no device state through the
            // plugin.
            return new Device();
        }

        /// <summary>
        /// Metadata. Данные не менять, так как плагин динамический (переберет все объекты с типом IEnumerable)
        /// </summary>
        public IEnumerable<ILcConnection> AvailableConnections
        {
            get { return _availableConnections; }
        }
    }
}
