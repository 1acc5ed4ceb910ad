/*
 * Frame header of five bytes: a fixed preamble byte, the length, source, target and identifier, in
 * that order.
 */
namespace Rennodex.Panel.HPLC.EasySep.UVD;

using Common.ParamsModelPresenter;

internal class HeaderPacket : HeaderPacket<byte>
{
    public static string SourcePropertyName = "Source";
    public static string TargetPropertyName = "Target";
    private byte _source = 0;
    private byte _target = 0;

    public override void Serialize(Wrapper wrapper)
    {
        wrapper.AsByte(() => 85, i => { }); // preamble
        // On reading, the preamble and length are skipped; only source, target and identifier are
        // stored.
        wrapper.AsByte(() => Length, b => { });
        // Writing sends 0x40 as source and 1 as target regardless of the Source and Target
        // properties.
        wrapper.AsByte(() => (byte)0x40, b => Source = b);
        wrapper.AsByte(() => (byte)1, b => Target = b);
        wrapper.AsByte(() => Id, b => Id = b);
    }

    public byte Source
    {
        get => _source;
        set => SetProperty(ref _source, value, SourcePropertyName);
    }

    public byte Target
    {
        get => _target;
        set => SetProperty(ref _target, value, TargetPropertyName);
    }
}
