/*
 * Holds one action notification for an autosampler. Serialize walks a 12-byte body: the sampler
 * number, the control value and 10 padding bytes. SelectPacket peeks at the first byte of an
 * incoming body and picks, from the existing instances, the one whose AutoSampler matches.
 */
using System.Linq;
using Rennodex.Panel.MelsaNia.Helpers;
using Rennodex.Panel.MelsaNia.Model;

namespace Rennodex.Panel.MelsaNia;

/// <summary>
///     AS 动作通知(1)
/// </summary>
public class AsActionNotificationPacket : PacketBase, IExtraIdPacket
{
    public const string AutoSamplerPropertyName = nameof(AutoSampler);
    AutoSamplerNumber _autoSampler;

    public const string ControlValuePropertyName = nameof(ControlValue);
    byte _controlValue;

    protected override byte P => 0x0B;

    protected override byte C => 0x81;

    /// <summary>
    /// A change notice is raised after a read, as in the other packets in this group.
    /// </summary>
    public override void Serialize(Wrapper wrapper)
    {
        wrapper.AsByte(() => (byte) AutoSampler, b => AutoSampler = (AutoSamplerNumber) b);
        wrapper.AsByte(() => ControlValue, b => ControlValue = b);
        wrapper.Skip(10);
        if (wrapper is ReaderWrapper) RaiseUpdated();
    }

    public IPacket SelectPacket(System.Collections.Generic.IEnumerable<IPacket> source, Wrapper wrapper)
    {
        var number = AutoSamplerNumber.Front;
        // Only the setter is needed here, to capture the peeked byte. Back(1) then rewinds, so
        // Serialize on the chosen packet reads that byte again from the start.
        wrapper.AsByte(() => 0, b => number = (AutoSamplerNumber) b);
        wrapper.Back(1);

        // Yields null when no instance in source has this sampler number.
        return source.OfType<AsActionNotificationPacket>()
            .FirstOrDefault(p => p.AutoSampler == number);
    }

    public AutoSamplerNumber AutoSampler
    {
        get { return _autoSampler; }
        set => SetProperty(ref _autoSampler, value);
    }

    public byte ControlValue
    {
        get { return _controlValue; }
        set => SetProperty(ref _controlValue, value);
    }
}
