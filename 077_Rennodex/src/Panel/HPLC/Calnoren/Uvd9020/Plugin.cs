/*
 * Registers the Uvd9020 spectrophotometric detector as a plugin. It reports its id, display name,
 * device type and category, creates a new Instrument on each GetInstrument call, and offers TCP as
 * its only connection type with serialized default connection parameters.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.HPLC.Calnoren.Properties;
using Rennodex.Panel.Plugin.Common;

namespace Rennodex.Panel.HPLC.Calnoren.Uvd9020
{
    public class Plugin : IPlugin
    {
        internal const string Id = "Rennodex.Panel.HPLC.Calnoren.Uvd9020";

        public string Name => Resources.Plugin_Name_Spectrophotometric_detector;

        public IInstrument GetInstrument() => new Instrument();

        string IPluginMetadata.Id => Id;

        public string PluginIcon { get; set; }
        public string PluginSvg { get; set; }

        /// <summary>
        /// BitConverter reads the four IPv4 address bytes in the machine's byte order to form the
        /// stored integer; the default port is 4242.
        /// </summary>
        public string DefaultConnectionParameters =>
            Serializer.SerializeToStrig(new ConnectionParameters
            {
                Address = BitConverter.ToUInt32(IPAddress.Parse("10.10.10.20").GetAddressBytes(), 0),
                Port = 4242
            }, null);

        public IEnumerable<ConnectionType> SupportedConnectionTypes => new[] {ConnectionType.Tcp};

        public DeviceType DeviceType => DeviceType.CALNOREN;
        public InstrumentCategory InstrumentCategory => InstrumentCategory.UV_VIS_Spectrophotometer;
    }
}
