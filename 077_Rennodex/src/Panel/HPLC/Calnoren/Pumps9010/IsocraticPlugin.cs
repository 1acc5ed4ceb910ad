/*
 * Registers the isocratic pump with the plugin host: a fixed identifier, a localized name, a new
 * IsocraticInstrument on each GetInstrument call, and Ethernet as the only connection type.
 */
using System;
using System.Collections.Generic;

using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Plugin.Common;
using Rennodex.Panel.HPLC.Calnoren.Properties;

namespace Rennodex.Panel.HPLC.Calnoren.Pumps9010
{
	public class IsocraticPlugin : IPlugin
	{
		public const String Id = "Rennodex.Panel.HPLC.Calnoren.CALNORENPump_Isocratic";
		String IPluginMetadata.Id => Id;
		public String Name => Resources.IsocraticPlugin_Name_Isocratic_pump;

		public IInstrument GetInstrument()
		{
			return new IsocraticInstrument();
		}

		public String PluginIcon { get; set; }
		public String PluginSvg { get; set; }

		/// <summary>
		/// Built fresh on each read: the default address goes through IPAddress.Address, is cast to
		/// 32 bits, is paired with port 4242, and is serialized to a string.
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
