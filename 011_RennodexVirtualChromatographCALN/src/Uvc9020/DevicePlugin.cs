/*
 * Exposes this device type to the host as an exported ILcDevicePlugin, giving a fixed Id, a device
 * class, a localized name and a factory for the device object.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.Plugin.Common;
using Rennodex.VirtualChromatograph.Common.Interfaces;
using Rennodex.VirtualChromatograph.CALNOREN.Properties;

namespace Rennodex.VirtualChromatograph.CALNOREN.Uvc9020
{
    /// <summary>
    /// The MEF Export attribute lets a composition container discover this class by the
    /// ILcDevicePlugin contract without a direct reference to it.
    /// </summary>
    [Export(typeof(ILcDevicePlugin))]
    public class DevicePlugin : ILcDevicePlugin, IPluginMetadata
    {
        public string Id
        {
            get { return "CALNORENUvc"; }
        }

        public LcDeviceClass DeviceClass
        {
            get
            {
                return LcDeviceClass.OKPD;
            }
        }

        private IEnumerable<ILcConnection> _availableConnections;

        public string Name
        {
            get { return Resources.Uvc9020_Plugin_Name; }
        }

        public IEnumerable<ILcConnection> AvailableConnections
        {
            get
            {
                return _availableConnections;
            }
        }

        /// <summary>
        /// Returns a new Device on every call; no instance is cached or shared between callers.
        /// </summary>
        public ILcRemoteDevice GetDevice()
        {
            return new Device();
        }
    }
}
