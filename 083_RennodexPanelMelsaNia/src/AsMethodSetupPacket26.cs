/*
 * Holds the sample-preparation part of an autosampler method. After the sampler and method numbers
 * come mixing time, heating temperature and heating time, one byte each, then 7 padding bytes for
 * a 12-byte body. SelectPacket peeks at the sampler byte so that a received body updates the
 * instance kept for that sampler.
 */
using System.Linq;
using Rennodex.Panel.MelsaNia.Helpers;
using Rennodex.Panel.MelsaNia.Model;

namespace Rennodex.Panel.MelsaNia;

/// <summary>
///     AS 方法设定(2)
/// </summary>
public class AsMethodSetupPacket26 : PacketBase, IExtraIdPacket, IAutosamplerPacket
{
    public const string AutoSamplerPropertyName = nameof(Autosampler);
    AutoSamplerNumber _autosampler;

    public const string MethodNumberPropertyName = nameof(MethodNumber);
    byte _methodNumber;

    public const string MixingTimePropertyName = nameof(MixingTime);
    byte _mixingTime;

    public const string HeatingTemperaturePropertyName = nameof(HeatingTemperature);
    byte _heatingTemperature;

    public const string HeatingTimePropertyName = nameof(HeatingTime);
    byte _heatingTime;

    protected override byte P => 0x0B;

    protected override byte C => 0x26;

    public override void Serialize(Wrapper wrapper)
    {
        // The sampler number must come first, because SelectPacket reads offset 0 to route the
        // body; moving this field would break the lookup.
        wrapper.AsByte(() => (byte) Autosampler, b => Autosampler = (AutoSamplerNumber) b);
        wrapper.AsByte(() => MethodNumber, b => MethodNumber = b);
        // These values are whole minutes and whole degrees Celsius, as the property docs say, sent
        // unscaled. Each is therefore limited to 0–255.
        wrapper.AsByte(() => MixingTime, b => MixingTime = b);
        wrapper.AsByte(() => HeatingTemperature, b => HeatingTemperature = b);
        wrapper.AsByte(() => HeatingTime, b => HeatingTime = b);
        wrapper.Skip(7);

        if (wrapper is ReaderWrapper) RaiseUpdated();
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
    ///     分析方法编号
    /// </summary>
    public byte MethodNumber
    {
        get { return _methodNumber; }
        set => SetProperty(ref _methodNumber, value);
    }

    /// <summary>
    ///     混匀时间(分钟)
    /// </summary>
    public byte MixingTime
    {
        get { return _mixingTime; }
        set => SetProperty(ref _mixingTime, value);
    }

    /// <summary>
    ///     加温温度(摄氏度)
    /// </summary>
    public byte HeatingTemperature
    {
        get { return _heatingTemperature; }
        set => SetProperty(ref _heatingTemperature, value);
    }

    /// <summary>
    ///     加温时间(分钟)
    /// </summary>
    public byte HeatingTime
    {
        get { return _heatingTime; }
        set => SetProperty(ref _heatingTime, value);
    }

    public IPacket SelectPacket(System.Collections.Generic.IEnumerable<IPacket> source, Wrapper wrapper)
    {
        var number = AutoSamplerNumber.Front;
        // Reads one byte and rewinds it with Back(1), which leaves the wrapper where Serialize
        // expects it. Returns null if no kept instance matches.
        wrapper.AsByte(() => 0, b => number = (AutoSamplerNumber) b);
        wrapper.Back(1);

        return source.OfType<AsMethodSetupPacket26>()
            .FirstOrDefault(p => p.Autosampler == number);
    }
}
