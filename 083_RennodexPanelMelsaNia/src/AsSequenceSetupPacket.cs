/*
 * Describes one sequence of an autosampler run: sequence count and index, sampler, first and last
 * vial, vial count, method number and injection volume. Unlike the other sampler-keyed packets,
 * the sampler number sits at the third byte, so SelectPacket skips two bytes before peeking at it.
 * The body is 7 field bytes, 1 padding byte, a 2-byte volume and 2 more padding bytes, 12 in all.
 */
using System.Linq;
using Rennodex.Panel.MelsaNia.Helpers;
using Rennodex.Panel.MelsaNia.Model;

namespace Rennodex.Panel.MelsaNia;

/// <summary>
///     AS 序列设定(1)
/// </summary>
public class AsSequenceSetupPacket : PacketBase, IExtraIdPacket, IAutosamplerPacket
{
    public const string TotalNumberOfSequencePropertyName = nameof(TotalNumberOfSequence);
    byte _totalNumberOfSequence;

    public const string CurrentSequencNumberPropertyName = nameof(CurrentSequencNumber);
    byte _currentSequencNumber;

    public const string AutosamplerPropertyName = nameof(Autosampler);
    AutoSamplerNumber _autosampler;

    public const string FirstSamplePropertyName = nameof(FirstSample);
    byte _firstSample;

    public const string LastSamplePropertyName = nameof(LastSample);
    byte _lastSample;

    public const string NumberOfSamplePropertyName = nameof(NumberOfSample);
    byte _numberOfSample;

    public const string MethodNoPropertyName = nameof(MethodNo);
    byte _methodNo;

    public const string SampleVolumePropertyName = nameof(SampleVolume);
    double _sampleVolume;

    protected override byte P => 0x0B;

    protected override byte C => 0x27;

    public override void Serialize(Wrapper wrapper)
    {
        wrapper.AsByte(() => TotalNumberOfSequence, b => TotalNumberOfSequence = b);
        wrapper.AsByte(() => CurrentSequencNumber, b => CurrentSequencNumber = b);
        // The sampler sits at offset 2 here. SelectPacket depends on this position, so inserting a
        // field before it means its Skip(2) and Back(3) must change to match.
        wrapper.AsByte(() => (byte) Autosampler, b => Autosampler = (AutoSamplerNumber) b);
        wrapper.AsByte(() => FirstSample, b => FirstSample = b);
        wrapper.AsByte(() => LastSample, b => LastSample = b);
        wrapper.AsByte(() => NumberOfSample, b => NumberOfSample = b);
        wrapper.AsByte(() => MethodNo, b => MethodNo = b);
        // One padding byte keeps the volume at offsets 8 and 9, with offsets 10 and 11 left as
        // padding.
        wrapper.Skip(1);
        // Volume travels in hundredths of a microlitre: 1.25 uL goes out as 125, and a read value
        // is divided by 100. At this scale a 16-bit field reaches only 655.35 uL.
        wrapper.AsUInt16(() => SampleVolume * 100, d => SampleVolume = d / 100);
        wrapper.Skip(2);

        if (wrapper is ReaderWrapper) RaiseUpdated();
    }

    /// <summary>
    ///     总计序列数
    /// </summary>
    public byte TotalNumberOfSequence
    {
        get { return _totalNumberOfSequence; }
        set => SetProperty(ref _totalNumberOfSequence, value);
    }

    /// <summary>
    ///     当前序列编号
    /// </summary>
    public byte CurrentSequencNumber
    {
        get { return _currentSequencNumber; }
        set => SetProperty(ref _currentSequencNumber, value);
    }

    /// <summary>
    ///     自动进样器编号
    /// </summary>
    public AutoSamplerNumber Autosampler
    {
        get { return _autosampler; }
        set => SetProperty(ref _autosampler, value);
    }

    /// <summary>
    ///     当前序列起始位置(进样瓶编号)
    /// </summary>
    public byte FirstSample
    {
        get { return _firstSample; }
        set => SetProperty(ref _firstSample, value);
    }

    /// <summary>
    ///     当前序列终止位置(进样瓶编号)
    /// </summary>
    public byte LastSample
    {
        get { return _lastSample; }
        set => SetProperty(ref _lastSample, value);
    }

    /// <summary>
    ///     进样瓶数量
    /// </summary>
    public byte NumberOfSample
    {
        get { return _numberOfSample; }
        set => SetProperty(ref _numberOfSample, value);
    }

    /// <summary>
    ///     进样方法Nr.
    /// </summary>
    public byte MethodNo
    {
        get { return _methodNo; }
        set => SetProperty(ref _methodNo, value);
    }

    /// <summary>
    ///     进样体积 (uL)
    /// </summary>
    public double SampleVolume
    {
        get { return _sampleVolume; }
        set => SetProperty(ref _sampleVolume, value);
    }

    public IPacket SelectPacket(System.Collections.Generic.IEnumerable<IPacket> source, Wrapper wrapper)
    {
        var number = AutoSamplerNumber.Front;
        // Steps over the sequence count and index and reads the sampler byte. Back(3) then rewinds
        // all three bytes, so Serialize starts from offset 0. Returns null if no instance has that
        // sampler.
        wrapper.Skip(2);
        wrapper.AsByte(() => 0, b => number = (AutoSamplerNumber) b);
        wrapper.Back(3);

        return source.OfType<AsSequenceSetupPacket>()
            .FirstOrDefault(p => p.Autosampler == number);
    }
}
