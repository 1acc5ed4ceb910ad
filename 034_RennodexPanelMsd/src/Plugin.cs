/*
 * Registers the MSD device with the panel. It reports its id, localized name, Ethernet as the only
 * connection type, analytical category and default connection settings, and creates a new
 * Instrument on each GetInstrument call. Search runs device discovery on a worker thread and turns
 * each header passed to its callback into ConnectionParameters for the caller.
 */
using System;
using System.Collections.Generic;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.MSD.Helpers;
using Rennodex.Panel.MSD.Properties;
using ConnectionType = Rennodex.Panel.Common.ConnectionType;

namespace Rennodex.Panel.MSD
{
    public class Plugin : IPlugin, IDevicePlugin
    {
        public const string Id = "MSD";

        string global::Rennodex.Panel.Plugin.Common.IPluginMetadata.Id => Id;

        public string Name => Resources.Plugin_Name_MSD;

        public IInstrument GetInstrument() => new Instrument();

        public string PluginIcon => null;

        public string PluginSvg { get; set; }

        /// <summary>
        /// Serialized anew on each read; the address is the IPAddress.Address value narrowed to
        /// uint.
        /// </summary>
        public string DefaultConnectionParameters =>
            Serializer.SerializeToStrig(new ConnectionParameters()
            {
                Address = (uint)System.Net.IPAddress.Parse("192.168.55.0").Address,
                Port = 80
            });

        public IEnumerable<ConnectionType> SupportedConnectionTypes
        {
            get
            {
                yield return ConnectionType.Ethernet;
            }
        }

        public DeviceType DeviceType => DeviceType.Jupiter;

        public InstrumentCategory InstrumentCategory => InstrumentCategory.InstrumentAnalytical;

        public void Search(Action<ConnectionParameters> findedAction)
        {
            PanelThreadHelper.QueueUserWorkItem(() =>
                MsdSearcher.Search(header =>
                {
                    // An unparsable port leaves portNumber at 0 instead of stopping the result
                    // from being reported.
                    int.TryParse(header.port, out var portNumber);
                    findedAction?.Invoke(new ConnectionParameters()
                    {
                        Serial = header.serial,
                        Address = (uint)System.Net.IPAddress.Parse(header.ip).Address,
                        PluginId = Id,
                        Port = portNumber
                    });
                }));
        }
    }
}
