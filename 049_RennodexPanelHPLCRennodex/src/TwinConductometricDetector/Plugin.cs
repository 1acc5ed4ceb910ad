/*
 * Plugin descriptor for the twin conductometric detector. It creates a new Instrument on every
 * GetInstrument call, reports itself as a detector that supports only TCP, and builds its default
 * connection string on demand.
 */
using System.Collections.Generic;
using System.Net;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.HPLC.Rennodex.Properties;
using Rennodex.Panel.Plugin.Common;

namespace Rennodex.Panel.HPLC.Rennodex.TwinConductometricDetector
{
    public class Plugin : IPlugin
    {
        public const string Id = "Rennodex.Panel.HPLC.Rennodex.TwinConductometricDetector";

        string IPluginMetadata.Id
        {
            get { return Id; }
        }

        public string Name
        {
            get { return Resources.Plugin_Name_Dual_ConductometricDetector; }
        }

        public IInstrument GetInstrument()
        {
            return new Instrument();
        }

        public string PluginIcon { get; set; }

        public string PluginSvg { get; }

        public string DefaultConnectionParameters
        {
            get
            {
                // A new ConnectionParameters is built and serialized on every read, from a fixed
                // IPv4 address and port 4242. The address is taken from IPAddress.Address and cast
                // to uint.
                var connectionParameters = new ConnectionParameters
                    {
                        Address = (uint) IPAddress.Parse("10.10.10.108").Address,
                        Port = 4242
                    };

                return Serializer.SerializeToStrig(connectionParameters);
            }
        }

        public IEnumerable<ConnectionType> SupportedConnectionTypes
        {
            // Returns a new single-element array on each read.
            get { return new[] {ConnectionType.TCP}; }
        }

        public DeviceType DeviceType { get; set; }

        public InstrumentCategory InstrumentCategory
        {
            get { return InstrumentCategory.Detector; }
        }
    }
}
