/*
 * Carries one detector reading: a wavelength, a count-prefixed run of float samples, then four
 * status bytes, in that order. Serialize builds a new Samples array on every call, which raises
 * one property change per frame. Updated fires only after a read, so listeners see all fields of
 * one frame already set.
 */
namespace Rennodex.Panel.HPLC.EasySep.UVD;

using Common.Helpers;
using Common.ParamsModelPresenter;

internal class DetectorDataPacket : NotifyPropertyChanged, IPacket<byte>
{
    internal const byte ID = 0x58;

    /// <summary>
    /// Applied to each received sample: a raw value of 0.002 is stored as 0.9.
    /// </summary>
    private const float Coefficient = 450;

    public static string WaveLengthPropertyName = "WaveLength";
    public static string ErrorCodePropertyName = "ErrorCode";
    public static string WaveLengthProgramFlagPropertyName = "WaveLengthProgramFlag";
    public static string FlagX3PropertyName = "FlagX3";
    public static string RefreshCodePropertyName = "RefreshCode";
    public static string SamplesPropertyName = "Samples";
    private ushort _waveLength;
    private byte _errorCode;
    private byte _waveLengthProgramFlag;
    private byte _flagX3;
    private byte _refreshCode;

    public void Serialize(Wrapper wrapper)
    {
        wrapper.AsUInt16(() => WaveLength, x => WaveLength = x);
        // The sample count arrives as one byte, so a frame holds at most 255 samples, and a count
        // of 0 gives an empty Samples array.
        var count = 0;
        wrapper.AsByte(() => 0, i => { count = i; });
        var samples = new float[count];
        for (var i = 0; i < count; i++)
        {
            wrapper.AsSingle(() => samples[i], f => samples[i] = f * Coefficient);
        }

        Samples = samples;
        // The status bytes follow the samples, so where they sit depends on the count just read.
        wrapper.AsByte(() => ErrorCode, b => ErrorCode = b);
        wrapper.AsByte(() => WaveLengthProgramFlag, b => WaveLengthProgramFlag = b);
        wrapper.AsByte(() => FlagX3, b => FlagX3 = b);
        wrapper.AsByte(() => RefreshCode, b => RefreshCode = b);

        if (wrapper is ReaderWrapper)
        {
            Updated?.Invoke(this, EventArgs.Empty);
        }
    }

    public byte Id => ID;
    public byte MaxLength { get; set; }

    public ushort WaveLength
    {
        get => _waveLength;
        set => SetProperty(ref _waveLength, value, WaveLengthPropertyName);
    }

    public byte ErrorCode
    {
        get => _errorCode;
        set => SetProperty(ref _errorCode, value, ErrorCodePropertyName);
    }

    public byte WaveLengthProgramFlag
    {
        get => _waveLengthProgramFlag;
        set => SetProperty(ref _waveLengthProgramFlag, value, WaveLengthProgramFlagPropertyName);
    }

    public byte FlagX3
    {
        get => _flagX3;
        set => SetProperty(ref _flagX3, value, FlagX3PropertyName);
    }

    public byte RefreshCode
    {
        get => _refreshCode;
        set => SetProperty(ref _refreshCode, value, RefreshCodePropertyName);
    }

    /// <summary>
    /// Published as a measured parameter under the alias Signal.
    /// </summary>
    [MeasuredParameter(Alias = "Signal")]
    public float[] Samples
    {
        get => _samples;
        set => SetProperty(ref _samples, value, SamplesPropertyName);
    }

    /// <summary>
    /// Starts as a one-element array, so Samples is not null before the first frame.
    /// </summary>
    private float[] _samples = new float[1];

    public event EventHandler? Updated;
}
