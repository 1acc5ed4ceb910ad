/*
 * Holds the detector settings block: wavelength, rise time, capacity and output range, six body
 * bytes in that order. The same Serialize fills the properties from a received frame or writes
 * them out, and Updated fires only after a read. Id is virtual so SetDetectorSettingsPacket can
 * send this layout under its own identifier.
 */
namespace Rennodex.Panel.HPLC.EasySep.UVD;

using Common.Helpers;
using Common.ParamsModelPresenter;

internal class DetectorSettingsPacket : NotifyPropertyChanged, IPacket<byte>
{
    internal const byte ID = 0x51;

    public static string WaveLengthPropertyName = "WaveLength";
    public static string RiseTimePropertyName = "RiseTime";
    public static string CapacityPropertyName = "Capacity";
    public static string OutputDiapasonPropertyName = "OutputDiapason";

    private ushort _waveLength = default;
    private double _riseTime = default;
    private byte _capacity = default;
    private ushort _outputDiapason = default;

    public void Serialize(Wrapper wrapper)
    {
        wrapper.AsUInt16(() => WaveLength, x => WaveLength = x);
        // Rise time travels as tenths in one byte: 1.5 goes out as 15, and a received 15 becomes
        // 1.5.
        wrapper.AsByte(() => RiseTime * 10, d => RiseTime = d/10.0);
        wrapper.AsByte(() => Capacity, b => Capacity = b);
        wrapper.AsUInt16(() => OutputDiapason, x => OutputDiapason = x);

        if (wrapper is ReaderWrapper)
        {
            Updated?.Invoke(this, EventArgs.Empty);
        }
    }

    public virtual byte Id => ID;
    /// <summary>
    /// Six body bytes plus 4.
    /// </summary>
    public byte MaxLength => 10;
    public event EventHandler? Updated;

    public ushort WaveLength
    {
        get => _waveLength;
        set => SetProperty(ref _waveLength, value, WaveLengthPropertyName);
    }

    public double RiseTime
    {
        get => _riseTime;
        set => SetProperty(ref _riseTime, value, RiseTimePropertyName);
    }

    public byte Capacity
    {
        get => _capacity;
        set => SetProperty(ref _capacity, value, CapacityPropertyName);
    }

    public ushort OutputDiapason
    {
        get => _outputDiapason;
        set => SetProperty(ref _outputDiapason, value, OutputDiapasonPropertyName);
    }
}
