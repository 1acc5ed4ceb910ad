/*
 * Packet 0x99 reports the state of one thermodesorber channel as fixed-point integers in a set
 * order. It holds a channel byte, four temperatures as signed 16-bit tenths, blowing flow and gas
 * pressure as unsigned 16-bit hundredths, then a stage byte and an alarm byte, 15 bytes in all.
 * Serialize scales values on the way out and divides them on the way in, so the properties hold
 * ordinary decimal values. Updated fires after a read when subscribed.
 */
using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2;

public class ThermoDesorberStatePacket : NotifyPropertyChanged, IPacket<byte>
{
    private static readonly byte MaxLength = new Lazy<byte>(() => new ThermoDesorberStatePacket().Length()).Value;
    private const byte Id = 0x99;

    public event EventHandler Updated;

    public void Serialize(Wrapper wrapper)
    {
        wrapper.AsByte(() => Channel, b => Channel = b);
        // Signed tenths allow negative temperatures: -12.5 goes out as -125, and the range is
        // -3276.8 to 3276.7.
        wrapper.AsInt16(() => TapTemperature * 10, d => TapTemperature = d / 10);
        wrapper.AsInt16(() => TubeTemperature * 10, d => TubeTemperature = d / 10);
        wrapper.AsInt16(() => TrapTemperature * 10, d => TrapTemperature = d / 10);
        wrapper.AsInt16(() => TransferLineTemperature * 10, d => TransferLineTemperature = d / 10);
        // Hundredths in unsigned 16 bits: 1.25 goes out as 125, and 0 to 655.35 is the range that
        // fits.
        wrapper.AsUInt16(() => BlowingFlow * 100, d => BlowingFlow = d / 100);
        wrapper.AsUInt16(() => GasPressure * 100, d => GasPressure = d / 100);
        wrapper.AsByte(() => Stage, b => Stage = b);
        // The TdsAlarm value travels as a single byte, so only values that fit in a byte cross the
        // wire.
        wrapper.AsByte(() => Alarm, b => Alarm = b);

        if (wrapper is ReaderWrapper && Updated != null) Updated(this, EventArgs.Empty);
    }


    private byte _channel;
    public byte Channel
    {
        get { return _channel; }
        set { SetProperty(ref _channel, value); }
    }

    private double _tapTemperature;
    public double TapTemperature
    {
        get { return _tapTemperature; }
        set { SetProperty(ref _tapTemperature, value); }
    }

    private double _tubeTemperature;
    public double TubeTemperature
    {
        get { return _tubeTemperature; }
        set { SetProperty(ref _tubeTemperature, value); }
    }

    private double _trapTemperature;
    public double TrapTemperature
    {
        get { return _trapTemperature; }
        set { SetProperty(ref _trapTemperature, value); }
    }

    private double _transferLineTemperature;
    public double TransferLineTemperature
    {
        get { return _transferLineTemperature; }
        set { SetProperty(ref _transferLineTemperature, value); }
    }

    private double _blowingFlow;
    public double BlowingFlow
    {
        get { return _blowingFlow; }
        set { SetProperty(ref _blowingFlow, value); }
    }

    private double _gasPressure;
    public double GasPressure
    {
        get { return _gasPressure; }
        set { SetProperty(ref _gasPressure, value); }
    }

    private byte _stage;
    public byte Stage
    {
        get { return _stage; }
        set { SetProperty(ref _stage, value); }
    }

    private TdsAlarm _alarm;
    public TdsAlarm Alarm
    {
        get { return _alarm; }
        set { SetProperty(ref _alarm, value); }
    }


    byte IPacket<byte>.Id => Id;
    byte IPacket<byte>.MaxLength => MaxLength;
}
