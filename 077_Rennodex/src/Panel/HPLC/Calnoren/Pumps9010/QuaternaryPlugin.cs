/*
 * Registers the quaternary pump with the plugin host: a fixed identifier, a localized name, a new
 * QuaternaryInstrument on each GetInstrument call, and Ethernet as the only connection type.
 */
using System;
using System.Collections.Generic;

using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Plugin.Common;
using Rennodex.Panel.HPLC.Calnoren.Properties;

namespace Rennodex.Panel.HPLC.Calnoren.Pumps9010
{
	public class QuaternaryPlugin : IPlugin
	{
		public const String Id = "Rennodex.Panel.HPLC.Calnoren.CALNORENPump_Quaternary";
		String IPluginMetadata.Id => Id;

		public String Name => Resources.QuaternaryPlugin_Name_Quaternary_pump;

		public IInstrument GetInstrument()
		{
			return new QuaternaryInstrument();
		}

		public String PluginIcon { get; set; }
		/// <summary>
		/// Get-only with no initializer, so it always returns null.
		/// </summary>
		public String PluginSvg { get; }

		/// <summary>
		/// Built fresh on each read: the address is cast to 32 bits, is paired with port 4242, and
		/// is serialized to a string.
		/// </summary>
		public String DefaultConnectionParameters => new ConnectionParameters
		{
			Address = (UInt32)System.Net.IPAddress.Parse("10.10.10.10").Address, Port = 4242
		}.SerializeToStrig();

		public IEnumerable<ConnectionType> SupportedConnectionTypes
		{
			get
			{
				yield return ConnectionType.Ethernet;
			}
		}

		public DeviceType DeviceType => DeviceType.Device;

		public global::Rennodex.Panel.Common.InstrumentCategory InstrumentCategory => global::Rennodex.Panel.Common.InstrumentCategory.Chromatography;
	}
}
