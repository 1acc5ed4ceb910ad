/*
 * Registers the oven as an Ethernet-only HPLC thermostat plugin. It supplies its Id, a localized
 * name, a new Instrument on each GetInstrument call, and default connection settings.
 */
using System.Collections.Generic;
using System.Net;

using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.HPLC.Rennodex.Properties;

namespace Rennodex.Panel.HPLC.Rennodex.Oven;

public class Plugin : IPlugin, IDevicePlugin, global::Rennodex.Panel.Plugin.Common.IPluginInfo, global::Rennodex.Panel.Plugin.Common.IPluginMetadata
{
    public const string Id = "Rennodex.Panel.HPLC.Rennodex.Oven";
    string global::Rennodex.Panel.Plugin.Common.IPluginMetadata.Id => Id;

    public string Name => Resources.Plugin_Name_Oven_214_5_868_052;

    public IInstrument GetInstrument() => new Instrument();

    public string PluginIcon { get; set; }

    public string PluginSvg { get; set; }

    /// <summary>
    /// Built afresh on each read: the address string is parsed, its IPAddress.Address value is cast
    /// to uint, and the result is serialized to text together with the port.
    /// </summary>
    public string DefaultConnectionParameters => Serializer.SerializeToStrig(new ConnectionParameters
    {
        Address = (uint)IPAddress.Parse("10.10.10.130").Address,
        Port = 4242
    });

    public IEnumerable<ConnectionType> SupportedConnectionTypes => new[] { ConnectionType.Eth };

    public DeviceType DeviceType => DeviceType.Hplc;

    public InstrumentCategory InstrumentCategory => InstrumentCategory.Thermostat;
}
