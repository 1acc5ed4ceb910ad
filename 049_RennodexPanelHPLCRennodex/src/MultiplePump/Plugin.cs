/*
 * Describes the multi-pump device plugin: its identifier, display name, default Ethernet
 * connection settings and device classification, and creates its Instrument.
 */
using System.Collections.Generic;
using System.Net;
using Rennodex.Panel.Common;
using Rennodex.Panel.Plugin.Common;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.HPLC.Rennodex.Pump;
using Rennodex.Panel.HPLC.Rennodex.Properties;

namespace Rennodex.Panel.HPLC.Rennodex.MultiplePump
{
	public class Plugin : IPlugin, IDevicePlugin, IPluginInfo, IPluginMetadata
	{
		public const string ID = "Rennodex.Panel.HPLC.Rennodex.MultiplePump";
		public string Id => ID;
		public string Name => Resources.MultiplePump_Plugin_Name;
		/// <summary>
		/// A new Instrument is built on each call.
		/// </summary>
		public IInstrument GetInstrument() => new Instrument();
		public string PluginIcon { get; set; }
		public string PluginSvg { get; set; }
		public string DefaultConnectionParameters
		{
			// Serialized afresh on each read; IPAddress.Address holds an IPv4 address in the low
			// 32 bits of a long, so the cast to uint keeps all four bytes.
			get => Serializer.SerializeToStrig(new ConnectionParameters
			{
				Address = (uint)IPAddress.Parse("10.10.10.110").Address,
				Port = 4242
			});
		}
		public IEnumerable<ConnectionType> SupportedConnectionTypes
		{
			get
			{
				// Ethernet is the only type yielded.
				yield return ConnectionType.Ethernet;
			}
		}

		public DeviceType DeviceType => DeviceType.Instrument;
		public InstrumentCategory InstrumentCategory => InstrumentCategory.DosimeticPump;
	}
}
