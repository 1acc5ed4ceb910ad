/*
 * Publishes the liquid autosampler to MEF composition as an ILcDevicePlugin, with its id, class,
 * display name and a factory for devices.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Rennodex.VirtualChromatograph.Rennodex.Properties;
using Rennodex.VirtualChromatograph.Common.Interfaces;

namespace Rennodex.VirtualChromatograph.Rennodex.LiquidAutoSampler
{
    [Export(typeof (ILcDevicePlugin))]
    public class DevicePlugin : ILcDevicePlugin
    {
        public ILcRemoteDevice GetDevice()
        {
            // Each call creates a new Device.
            return new Device();
        }

        public string Id
        {
            get { return "LiquidEthernetAutosampler"; }
        }

        public LcDeviceClass DeviceClass
        {
            get { return LcDeviceClass.AutoSampler; }
        }

        public string Name
        {
            get { return Resources.AutoLiquidSampler; }
        }

        public IEnumerable<ILcConnection> AvailableConnections
        {
            // Returns null, not an empty sequence.
            get { return null; }
        }
    }
}
