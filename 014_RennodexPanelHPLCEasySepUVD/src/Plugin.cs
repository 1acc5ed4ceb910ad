/*
 * Registers the detector with the host: a fixed plugin id, a localized display name, a new
 * Instrument on each GetInstrument call, and serial as the only connection type.
 */
namespace Rennodex.Panel.HPLC.EasySep.UVD;

using Common;
using Common.Primitives.Helpers;
using Rennodex.Panel.Plugin.Common;
using Properties;

public class Plugin : IPlugin
{
    public const string ID = "Rennodex.Panel.HPLC.EasySep.UVD";

    public string Id => ID;
    public string Name => Resources.Plugin_Name_Spectrophotometric_Detector_ES;

    public IInstrument GetInstrument()
    {
        return new Instrument();
    }

    public string? PluginIcon { get; set; }
    public string? PluginSvg { get; set; }

    /// <summary>
    /// Serial at 9600 baud, serialized to a string; a new object is built on each read.
    /// </summary>
    public string DefaultConnectionParameters => new ConnectionParameters
    {
        ConnectionType = ConnectionType.Serial,
        SerialPortBaudRate = 9600
    }.SerializeToStrig();

    public IEnumerable<ConnectionType> SupportedConnectionTypes
    {
        get
        {
            yield return ConnectionType.Serial;
        }
    }

    public DeviceType DeviceType => DeviceType.CompleteInstrument;

    public InstrumentCategory InstrumentCategory => InstrumentCategory.Chromatograph;
}
