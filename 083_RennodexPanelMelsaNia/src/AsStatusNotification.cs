/*
 * Decodes the status of an autosampler or of the 150 sample tray; the first byte decides which
 * layout follows. Front and Back carry running status, alarm status, current vial and the counts
 * of finished and remaining injections. SampleTray150 carries its own alarm status and a
 * temperature. Both variants fill 5 bytes after the sampler byte, and 6 padding bytes follow, for
 * a 12-byte body. SelectPacket peeks at the same first byte so each sampler or tray keeps its own
 * instance.
 */
using System;
using System.Linq;
using Rennodex.Panel.MelsaNia.Helpers;
using Rennodex.Panel.MelsaNia.Model;

namespace Rennodex.Panel.MelsaNia;

/// <summary>
///     AS 状态通知
/// </summary>
public class AsStatusNotification : PacketBase, IExtraIdPacket, IAutosamplerPacket
{
    public const string AutoSamplerPropertyName = nameof(Autosampler);
    AutoSamplerNumber _autosampler;

    public const string RunningStatusPropertyName = nameof(RunningStatus);
    AsRunningStatus _runningStatus;

    public const string AlarmStatusPropertyName = nameof(AlarmStatus);
    AsAlarmStatus _alarmStatus;

    public const string CurrentSampleNoPropertyName = nameof(CurrentSampleNo);
    byte _currentSampleNo;

    public const string FinishSampleTimesPropertyName = nameof(FinishSampleTimes);
    byte _finishSampleTimes;

    public const string ResidueSampleTimesPropertyName = nameof(ResidueSampleTimes);
    byte _residueSampleTimes;

    public const string AlarmStatus150PropertyName = nameof(AlarmStatus150);
    AsAlarmStatus150 _alarmStatus150;

    public const string CurrentTemperaturePropertyName = nameof(CurrentTemperature);
    private double _currentTemperature;

    protected override byte P => 0x0B;

    protected override byte C => 0x80;

    public override void Serialize(Wrapper wrapper)
    {
        // This must run before the switch. On a read the switch then tests the value just set from
        // the body; on a write it tests the current property.
        wrapper.AsByte(() => (byte) Autosampler, b => Autosampler = (AutoSamplerNumber) b);
        switch (Autosampler)
        {
            // Fields outside the chosen branch keep their previous values. A Front or Back body
            // leaves AlarmStatus150 and CurrentTemperature untouched, and a tray body leaves the
            // sampler fields untouched.
            case AutoSamplerNumber.Front:
            case AutoSamplerNumber.Back:
                wrapper.AsByte(() => (byte) RunningStatus, b => RunningStatus = (AsRunningStatus) b);
                wrapper.AsByte(() => (byte) AlarmStatus, b => AlarmStatus = (AsAlarmStatus) b);
                wrapper.AsByte(() => CurrentSampleNo, b => CurrentSampleNo = b);
                wrapper.AsByte(() => FinishSampleTimes, b => FinishSampleTimes = b);
                wrapper.AsByte(() => ResidueSampleTimes, b => ResidueSampleTimes = b);
                break;
            // This branch uses 1 + 1 + 1 + 2 bytes, matching the five single bytes of the other
            // branch, so the trailing Skip(6) ends at the same place.
            case AutoSamplerNumber.SampleTray150:
                wrapper.Skip(1);
                wrapper.AsByte(() => (byte) AlarmStatus150, b => AlarmStatus150 = (AsAlarmStatus150) b);
                wrapper.Skip(1);
                // Temperature travels in tenths: 37.5 goes out as 375, and a read value is divided
                // by 10.
                wrapper.AsUInt16(() => CurrentTemperature * 10, d => CurrentTemperature = d / 10);
                break;
            default:
                // Any other sampler number throws in either direction. It does so before the
                // padding is skipped or the update is raised.
                throw new ArgumentOutOfRangeException();
        }

        wrapper.Skip(6);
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
    ///     运行状态
    /// </summary>
    public AsRunningStatus RunningStatus
    {
        get { return _runningStatus; }
        set => SetProperty(ref _runningStatus, value);
    }

    /// <summary>
    ///     报警状态
    /// </summary>
    public AsAlarmStatus AlarmStatus
    {
        get { return _alarmStatus; }
        set => SetProperty(ref _alarmStatus, value);
    }

    /// <summary>
    ///     当前样品编号
    /// </summary>
    public byte CurrentSampleNo
    {
        get { return _currentSampleNo; }
        set => SetProperty(ref _currentSampleNo, value);
    }

    /// <summary>
    ///     进样完成次数
    /// </summary>
    public byte FinishSampleTimes
    {
        get { return _finishSampleTimes; }
        set => SetProperty(ref _finishSampleTimes, value);
    }

    /// <summary>
    ///     进样剩余次数
    /// </summary>
    public byte ResidueSampleTimes
    {
        get { return _residueSampleTimes; }
        set => SetProperty(ref _residueSampleTimes, value);
    }

    /// <summary>
    ///     150 样品仓报警状态
    /// </summary>
    public AsAlarmStatus150 AlarmStatus150
    {
        get { return _alarmStatus150; }
        set => SetProperty(ref _alarmStatus150, value);
    }

    /// <summary>
    ///     当前温度
    /// </summary>
    public double CurrentTemperature
    {
        get { return _currentTemperature; }
        set => SetProperty(ref _currentTemperature, value);
    }

    public IPacket SelectPacket(System.Collections.Generic.IEnumerable<IPacket> source, Wrapper wrapper)
    {
        var number = AutoSamplerNumber.Front;
        // Peeks at offset 0 and rewinds one byte. Returns null when no kept instance has that
        // number.
        wrapper.AsByte(() => 0, b => number = (AutoSamplerNumber) b);
        wrapper.Back(1);

        return source.OfType<AsStatusNotification>()
            .FirstOrDefault(p => p.Autosampler == number);
    }
}
