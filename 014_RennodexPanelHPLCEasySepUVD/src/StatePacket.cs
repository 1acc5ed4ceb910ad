/*
 * Device status frame: two light energy readings, a lamp byte and two lamp time counters, thirteen
 * body bytes in that order. Each field is read or written through its getter and setter pair, and
 * Updated fires only after a read, so listeners see a whole frame.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.HPLC.EasySep.UVD;

internal class StatePacket : NotifyPropertyChanged, IPacket<byte>
{
    public const byte ID = 0x5B;

    public static string LightEnergyPropertyName = "LightEnergy";
    public static string LightEnergyEthalonePropertyName = "LightEnergyEthalone";
    public static string DeuteriumLampPropertyName = "DeuteriumLamp";
    public static string DeuteriumLampUsageTimePropertyName = "DeuteriumLampUsageTime";
    public static string DeuteriumLampTurnOnTimePropertyName = "DeuteriumLampTurnOnTime";
    private double _lightEnergy = default;
    private double _lightEnergyEthalone = default;
    private byte _deuteriumLamp = default;
    private ushort _deuteriumLampUsageTime = default;
    private ushort _deuteriumLampTurnOnTime = default;

    public void Serialize(Wrapper wrapper)
    {
        // Both energy values travel as unsigned 32-bit integers and are held as doubles, which
        // represent every such value exactly.
        wrapper.AsUInt32(() => LightEnergy, u => LightEnergy = u);
        wrapper.AsUInt32(() => LightEnergyEthalone, u => LightEnergyEthalone = u);
        // The lamp byte is kept raw, unlike DeuteriumLampPacket, which folds its byte into a bool.
        wrapper.AsByte(() => DeuteriumLamp, b => DeuteriumLamp = b);
        // Usage and turn-on times are 16-bit counters, so each ranges from 0 to 65535.
        wrapper.AsUInt16(() => DeuteriumLampUsageTime, x => DeuteriumLampUsageTime = x);
        wrapper.AsUInt16(() => DeuteriumLampTurnOnTime, x => DeuteriumLampTurnOnTime = x);

        if (wrapper is ReaderWrapper)
        {
            Updated?.Invoke(this, EventArgs.Empty);
        }
    }

    public byte Id => ID;
    /// <summary>
    /// Settable, unlike the fixed lengths of the settings and lamp packets.
    /// </summary>
    public byte MaxLength { get; set; }
    public event EventHandler? Updated;

    public double LightEnergy
    {
        get => _lightEnergy;
        set => SetProperty(ref _lightEnergy, value, LightEnergyPropertyName);
    }

    public double LightEnergyEthalone
    {
        get => _lightEnergyEthalone;
        set => SetProperty(ref _lightEnergyEthalone, value, LightEnergyEthalonePropertyName);
    }

    public byte DeuteriumLamp
    {
        get => _deuteriumLamp;
        set => SetProperty(ref _deuteriumLamp, value, DeuteriumLampPropertyName);
    }

    public ushort DeuteriumLampUsageTime
    {
        get => _deuteriumLampUsageTime;
        set => SetProperty(ref _deuteriumLampUsageTime, value, DeuteriumLampUsageTimePropertyName);
    }

    public ushort DeuteriumLampTurnOnTime
    {
        get => _deuteriumLampTurnOnTime;
        set => SetProperty(ref _deuteriumLampTurnOnTime, value, DeuteriumLampTurnOnTimePropertyName);
    }
}
