/*
 * Describes the diode array detector to the host as a device plugin. It supplies its id, its
 * localized name, a new Instrument on each GetInstrument call, default Ethernet connection
 * parameters serialized to a string, and its device type and instrument category.
 */
using System.Collections.Generic;
using System.Net;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.HPLC.Calnoren.Helpers;
using Rennodex.Panel.Plugin.Common;

namespace Rennodex.Panel.HPLC.Calnoren.PDA
{
    public class Plugin : IPlugin, IDevicePlugin, IPluginInfo, IPluginMetadata
    {
        public const string Id = "Rennodex.Panel.HPLC.Calnoren.PDA";

        string IPluginMetadata.Id => Id;

        public string Name => Properties.Resources.Plugin_Name_Diode_array_detector;

        public IInstrument GetInstrument() => new Instrument();

        public string PluginIcon { get; set; }
        public string PluginSvg => null;

        /// <summary>
        /// IPAddress.Address gives the IPv4 bytes packed into a long, which is cast to uint, and a
        /// new string is built on every read of this property.
        /// </summary>
        public string DefaultConnectionParameters =>  Serializer.SerializeToStrig(new ConnectionParameters()
        {
            Address = (uint)IPAddress.Parse("10.10.10.60").Address, //Ethernet
            Port = 1004
        });

        public IEnumerable<ConnectionType> SupportedConnectionTypes
        {
            get
            {
                // Ethernet is the only connection type yielded.
                yield return ConnectionType.Ethernet;
            }
        }

        public DeviceType DeviceType => DeviceType.HardwareSystemProfile;
        public InstrumentCategory InstrumentCategory => InstrumentCategory.ChromatographicDetector;
    }
}
