/*
 * Registers the detector with MEF as an ILcDevicePlugin. It reports the Device Id constant, a
 * fixed device class and a resource-based name, and builds a new Device on each GetDevice call.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Rennodex.VirtualChromatograph.Common.Interfaces;
using Rennodex.VirtualChromatograph.CALNOREN.RID9170;
using Rennodex.Panel.Plugin.Common;

namespace Rennodex.VirtualChromatograph.CALNOREN.RID9170
{
    [Export(typeof(ILcDevicePlugin))]
    public class DevicePlugin : ILcDevicePlugin
    {
        public string Id
        {
            get { return Device.Id; }
        }
        public LcDeviceClass DeviceClass
        {
            get { return LcDeviceClass.Hmi; }
        }
        public string Name
        {
            get { return Properties.Resources.RID9170Plugin_Name; }
        }

        public IEnumerable<ILcConnection> AvailableConnections
        {
            get { return _availableConnections; }
        }
        /// <summary>
        /// Never assigned, so AvailableConnections is always null.
        /// </summary>
        private IEnumerable<ILcConnection> _availableConnections = null;




        public ILcRemoteDevice GetDevice()
        {
            // Each call builds a separate Device with its own serial connection and event
            // subscriptions.
            return new Device();
        }


    }
}
