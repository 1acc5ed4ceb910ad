/*
 * Spectrum scan request made of a start wavelength, a stop wavelength and a resolution byte, five
 * body bytes in that order. Serialize reads or writes the same three fields through each getter
 * and setter pair, so one method serves both directions.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.HPLC.EasySep.UVD;

internal class StartSpectrumScanPacket : NotifyPropertyChanged, IPacket<byte>
{
    internal const byte ID = 0x46;

    public static string StartWaveLengthPropertyName = "StartWaveLength";
    public static string StopWaveLengthPropertyName = "StopWaveLength";
    public static string ScanResolutionPropertyName = "ScanResolution";
    private ushort _startWaveLength;
    private ushort _stopWaveLength;
    private byte _scanResolution;

    public event EventHandler? Updated;

    public void Serialize(Wrapper wrapper)
    {
        // Each wavelength takes 16 bits, so it ranges from 0 to 65535.
        wrapper.AsUInt16(() => StartWaveLength, x => StartWaveLength = x);
        wrapper.AsUInt16(() => StopWaveLength, x => StopWaveLength = x);
        wrapper.AsByte(() => ScanResolution, b => ScanResolution = b);
    }

    public ushort StartWaveLength
    {
        get => _startWaveLength;
        set => SetProperty(ref _startWaveLength, value, StartWaveLengthPropertyName);
    }

    public ushort StopWaveLength
    {
        get => _stopWaveLength;
        set => SetProperty(ref _stopWaveLength, value, StopWaveLengthPropertyName);
    }

    public byte ScanResolution
    {
        get => _scanResolution;
        set => SetProperty(ref _scanResolution, value, ScanResolutionPropertyName);
    }

    public byte Id => ID;
    /// <summary>
    /// Five body bytes plus 4.
    /// </summary>
    public byte MaxLength => 9;
}
