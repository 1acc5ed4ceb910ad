/*
 * Reports the autosampler configuration as three raw bytes: front sampler, back sampler and sample
 * tray. Nine padding bytes follow, for a 12-byte body.
 */
using Rennodex.Panel.MelsaNia.Helpers;

namespace Rennodex.Panel.MelsaNia;

/// <summary>
///     AS 获取配置信息 RES
/// </summary>
public class AsGetConfigurationInformation : PacketBase
{
    /// <summary>
    /// The constants come from nameof, so renaming a property keeps its string in step with it.
    /// </summary>
    public const string FrontAutosamplerPropertyName = nameof(FrontAutosampler);
    byte _frontAutosampler;

    public const string BackAutosamplerPropertyName = nameof(BackAutosampler);
    byte _backAutosampler;

    public const string SampleTrayPropertyName = nameof(SampleTray);
    byte _sampleTray;

    protected override byte P => 0x0B;

    protected override byte C => 0x82;

    public override void Serialize(Wrapper wrapper)
    {
        // Field order is the wire order. Each call gives both a getter and a setter, so the same
        // list describes the layout for reading and for writing.
        wrapper.AsByte(() => FrontAutosampler, b => FrontAutosampler = b);
        wrapper.AsByte(() => BackAutosampler, b => BackAutosampler = b);
        wrapper.AsByte(() => SampleTray, b => SampleTray = b);
        wrapper.Skip(9);

        if (wrapper is ReaderWrapper) RaiseUpdated();
    }

    public byte FrontAutosampler
    {
        get { return _frontAutosampler; }
        set => SetProperty(ref _frontAutosampler, value);
    }

    public byte BackAutosampler
    {
        get { return _backAutosampler; }
        set => SetProperty(ref _backAutosampler, value);
    }

    public byte SampleTray
    {
        get { return _sampleTray; }
        set => SetProperty(ref _sampleTray, value);
    }
}
