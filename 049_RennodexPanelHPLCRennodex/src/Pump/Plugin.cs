/*
 * Describes the pump to the host: a fixed identifier, a display name from resources, a factory for
 * its Instrument, and a default connection over LAN UDP. It is classed as a hardware pump.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.HPLC.Rennodex.Properties;

namespace Rennodex.Panel.HPLC.Rennodex.Pump
{
    public class Plugin : IPlugin, IDevicePlugin
    {
        public const string Id = "Rennodex.Panel.HPLC.Rennodex.Pump";

        string global::Rennodex.Panel.Plugin.Common.IPluginMetadata.Id => Id;


        public string Name => Resources.Plugin_Name_Analytic_Pump_214_5_883_04X;

        public IInstrument GetInstrument() => new Instrument();

        public string PluginIcon { get; set; }

        public string PluginSvg { get; }

        /// <summary>
        /// This is rebuilt on each read. BitConverter packs the address bytes into a UInt32 in
        /// machine byte order, and then the parameters are serialized to a string.
        /// </summary>
        public string DefaultConnectionParameters => new ConnectionParameters
            {
                Address = BitConverter.ToUInt32(IPAddress.Parse("10.10.10.110").GetAddressBytes()),
                Port = 4242
            }
            .SerializeToStrig();

        public IEnumerable<ConnectionType> SupportedConnectionTypes => new[] { ConnectionType.LanUdp };

        public DeviceType DeviceType => DeviceType.Hardware;

        public InstrumentCategory InstrumentCategory => InstrumentCategory.Pump;
    }
}
