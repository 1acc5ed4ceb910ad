/*
 * Packet 0x9B reports the state of one flow-switch channel in five bytes: channel, temperature in
 * 16 bits, a Consist byte and a sensor-present flag byte. A read fills the properties and then
 * raises Updated if it has subscribers.
 */
using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2;

public class FlowSwitchStatePacket : NotifyPropertyChanged, IPacket<byte>
{
    private static readonly byte MaxLength = new Lazy<byte>(() => new FlowSwitchStatePacket().Length()).Value;
    private const byte Id = 0x9B;

    public event EventHandler Updated;

    public void Serialize(Wrapper wrapper)
    {
        wrapper.AsByte(() => Channel, b => Channel = b);
        // The temperature is scaled by ten for the wire, so 23.5 is sent as 235. The unsigned 16
        // bits limit it to 0 through 6553.5.
        wrapper.AsUInt16(() => Temperature * 10, d => Temperature = d / 10);
        wrapper.AsByte(() => Consist, b => Consist = b);
        // Written as 1 or 0; on reading, any nonzero byte counts as present.
        wrapper.AsByte(() => TemperatureSensorPresent ? 1 : 0, i => TemperatureSensorPresent = i > 0);

        if (wrapper is ReaderWrapper && Updated != null) Updated(this, EventArgs.Empty);
    }


    private byte _channel;

    public byte Channel
    {
        get { return _channel; }
        set { SetProperty(ref _channel, value); }
    }

    private double _temperature;

    public double Temperature
    {
        get { return _temperature; }
        set { SetProperty(ref _temperature, value); }
    }

    private byte _consist;

    public byte Consist
    {
        get { return _consist; }
        set { SetProperty(ref _consist, value); }
    }

    private bool _temperatureSensorPresent;

    public bool TemperatureSensorPresent
    {
        get { return _temperatureSensorPresent; }
        set { SetProperty(ref _temperatureSensorPresent, value); }
    }


    byte IPacket<byte>.Id => Id;
    byte IPacket<byte>.MaxLength => MaxLength;
}
