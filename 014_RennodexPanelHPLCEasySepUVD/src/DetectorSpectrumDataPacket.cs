/*
 * Carries one spectrum scan result: start and stop wavelengths, a count-prefixed list of float
 * samples, then two status bytes. Each call builds a new Samples array, so the property changes
 * once per frame. Updated is raised only after reading, once every field is set.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.HPLC.EasySep.UVD;

internal class DetectorSpectrumDataPacket : NotifyPropertyChanged, IPacket<byte>
{
    internal const byte ID = 0x59;

    public static string StartWaveLengthPropertyName = "StartWaveLength";
    public static string StopWaveLengthPropertyName = "StopWaveLength";
    public static string SamplesPropertyName = "Samples";
    public static string ErrorCodePropertyName = "ErrorCode";
    public static string RefreshCodePropertyName = "RefreshCode";
    private ushort _startWaveLength;
    private ushort _stopWaveLength;
    private byte _errorCode;
    private byte _refreshCode;

    public void Serialize(Wrapper wrapper)
    {
        wrapper.AsUInt16(() => StartWaveLength, x => StartWaveLength = x);
        wrapper.AsUInt16(() => StopWaveLength, x => StopWaveLength = x);
        var count = 0;
        // One byte gives the sample count, capping a frame at 255 values; zero yields an empty
        // array.
        wrapper.AsByte(() => 0, i => { count = i; });
        var samples = new float[count];
        for (var i = 0; i < count; i++)
        {
            wrapper.AsSingle(() => samples[i],
                f => samples[i] = float.IsNaN(f) || float.IsInfinity(f) ? 0 : f);
        }

        Samples = samples;
        // The status bytes come after the samples, so their offset moves with the count.
        wrapper.AsByte(() => ErrorCode, b => ErrorCode = b);
        wrapper.AsByte(() => RefreshCode, b => RefreshCode = b);

        if (wrapper is ReaderWrapper)
        {
            Updated?.Invoke(this, EventArgs.Empty);
        }
    }

    public byte Id => ID;
    public byte MaxLength { get; set; }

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

    /// <summary>
    /// Published as a measured parameter under the alias SpectrumSignal, apart from the
    /// single-wavelength Signal.
    /// </summary>
    [MeasuredParameter(Alias = "SpectrumSignal")]
    public float[] Samples
    {
        get => _samples;
        set => SetProperty(ref _samples, value, SamplesPropertyName);
    }

    /// <summary>
    /// A non-null one-element array until the first frame arrives.
    /// </summary>
    private float[] _samples = new float[1];

    public byte ErrorCode
    {
        get => _errorCode;
        set => SetProperty(ref _errorCode, value, ErrorCodePropertyName);
    }

    public byte RefreshCode
    {
        get => _refreshCode;
        set => SetProperty(ref _refreshCode, value, RefreshCodePropertyName);
    }

    public event EventHandler? Updated;
}
