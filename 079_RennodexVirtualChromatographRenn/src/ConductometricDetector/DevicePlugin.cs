/*
 * MEF-exported plugin entry that identifies the conductometric detector by Device.ID and the
 * shared resource name, and builds a new Device on each GetDevice call.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Rennodex.Panel.Plugin.Common;
using Rennodex.VirtualChromatograph.Rennodex.Properties;
using Rennodex.VirtualChromatograph.Common.Interfaces;

namespace Rennodex.VirtualChromatograph.Rennodex.ConductometricDetector
{
	[Export(typeof (ILcDevicePlugin))]
	class DevicePlugin : ILcDevicePlugin
	{
		public string Id
		{
			get { return Device.ID; }
		}

		public LcDeviceClass DeviceClass { get { return LcDeviceClass.ConductometricDetector; } }

		public string Name
		{
			get { return Resources.ConductometricDetector_DeviceName; }
		}

		public ILcRemoteDevice GetDevice()
		{
			return new Device();
		}

		/// <summary>
		/// Returns null, not an empty sequence, so enumerating it directly throws.
		/// </summary>
		public IEnumerable<ILcConnection> AvailableConnections { get { return null; } }
	}
}
