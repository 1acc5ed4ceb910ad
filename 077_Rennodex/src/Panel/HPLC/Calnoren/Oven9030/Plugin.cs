/*
 * Registers the oven instrument with the panel. It gives the plugin's name, creates a new
 * Instrument on each GetInstrument call and supports only TCP. Its default connection parameters
 * are serialized from a fixed address and port 4242.
 */
using System.Collections.Generic;
using Rennodex.Panel.Common;
using Rennodex.Panel.HPLC.Calnoren.Properties;
using Rennodex.Panel.Plugin.Common;
using Rennodex.Panel.Common.Primitives.Helpers;
using System.Net;

namespace Rennodex.Panel.HPLC.Calnoren.Oven9030
{
    public class Plugin : IPlugin, IDevicePlugin, IPluginInfo, IPluginMetadata
    {
        /// <summary>
        /// Equals the string Instrument.PluginId returns.
        /// </summary>
        public const string Id = "Rennodex.Panel.HPLC.Calnoren.Oven9030";

        string IPluginMetadata.Id => Plugin.Id;

        public string Name => Resources.Plugin_Name_Oven;
        
        public IInstrument GetInstrument()
        {
            return new Instrument();
        }

        /// <summary>
        /// Neither icon property is ever assigned, so both stay null.
        /// </summary>
        public string PluginIcon { get; }
        public string PluginSvg { get; }

        /// <summary>
        /// IPAddress.Address packs the IPv4 bytes into a long, which is then cast to uint for
        /// ConnectionParameters.
        /// </summary>
        public string DefaultConnectionParameters =>
            Serializer.SerializeToStrig(new ConnectionParameters
            {
                Address = (uint)IPAddress.Parse("10.10.10.30").Address,
                Port = 4242
            });

        public IEnumerable<ConnectionType> SupportedConnectionTypes => new[]
        {
            ConnectionType.Tcp
        };

        public DeviceType DeviceType => DeviceType.SingleInstrument;

        public InstrumentCategory InstrumentCategory => InstrumentCategory.HplcOven;
    }
}
