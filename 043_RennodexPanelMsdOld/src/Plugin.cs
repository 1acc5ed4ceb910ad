/*
 * Registers the MSD v1 device with the panel. It names the plugin, creates its Instrument,
 * supplies Ethernet-only default connection settings and finds devices through Pm3Searcher.
 */
using System.Collections.Generic;
using System.Net;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.MsdOld.Properties;
using Rennodex.Panel.SimplePM3.Helpers;
using Rennodex.Panel.Plugin.Common;

namespace Rennodex.Panel.MsdOld
{
	public class Plugin : IPlugin, IDevicePlugin, IPluginInfo, IPluginMetadata, IPluginSearch
    {
		public const string ID = "Rennodex.Panel.MsdOld";

        public string Id { get { return ID; } }

        public string Name
        {
            get
            {
				return Resources.Plugin_Name_MSD_v1;
            }
        }

        public IInstrument GetInstrument()
        {
			// Each call returns a new Instrument.
			return new Instrument();
        }

		public string PluginIcon { get; set; }

		public string PluginSvg { get; set; }

		public string DefaultConnectionParameters
		{
			get
			{
				// Serialized anew on every read. IPAddress.Address packs the four bytes into a
				// long, which is narrowed to uint, and the port matches the one Search assigns.
				return Serializer.SerializeToStrig(new ConnectionParameters
				{
					Address = (uint)IPAddress.Parse("192.168.55.0").Address,
					Port = 5300,
				});
			}
		}

		public IEnumerable<ConnectionType> SupportedConnectionTypes { get { return new[] { ConnectionType.Ethernet }; } }

		public DeviceType DeviceType => DeviceType.Msd;

		public InstrumentCategory InstrumentCategory
		{
			get { return InstrumentCategory.Gc; }
		}

		public void Search(System.Action<ConnectionParameters> findedAction)
		{
			// Search returns at once; found devices reach findedAction later, from the queued work
			// item.
			PanelThreadHelper.QueueUserWorkItem(() =>
			{
				Pm3Searcher.Search((parameters =>
				{
					// The found parameters are tagged with this plugin's id, then a fresh
					// ConnectionParameters is built from their MSD address and serial.
					parameters.PluginId = ID;
					var connectionParameter = new ConnectionParameters
					{
						Port = 5300,
						Address = parameters.MsdAddress,
						PluginId = Id,
						DeviceType = DeviceType.Msd,
						Serial = parameters.Serial
					};

					findedAction(connectionParameter);
				}), DeviceType.Msd, false);
			});
		}
	}
}
