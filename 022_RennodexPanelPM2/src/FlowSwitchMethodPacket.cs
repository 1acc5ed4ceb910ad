/*
 * Packet 0x9A carries one channel's valve-switching method: a channel byte followed by four 16-bit
 * fields in a fixed order, nine bytes in all. The fields are temperature, valve number, switching
 * delay and switching time. The one Serialize method both writes from the getters and reads into
 * the setters. Updated is raised only after a read, and only when something has subscribed.
 */
using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2;

public class FlowSwitchMethodPacket : NotifyPropertyChanged, IPacket<byte>
{
    private static readonly byte MaxLength = new Lazy<byte>(() => new FlowSwitchMethodPacket().Length()).Value;
    private const byte Id = 0x9A;

    public event EventHandler Updated;

    /// <summary>
    /// The order of these calls is the wire layout, so reordering them changes what the other side
    /// decodes.
    /// </summary>
    public void Serialize(Wrapper wrapper)
    {
        wrapper.AsByte(() => Channel, b => Channel = b);
        wrapper.AsUInt16(() => Temperature, d => Temperature = d);
        wrapper.AsUInt16(() => ValveNumber, i => ValveNumber = i);
        wrapper.AsUInt16(() => ValveSwitchingDelay, d => ValveSwitchingDelay = d);
        wrapper.AsUInt16(() => ValveSwitchingTime, d => ValveSwitchingTime = d);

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

    /// <summary>
    /// Held as an int but carried in 16 unsigned bits, so only 0 through 65535 fits on the wire.
    /// </summary>
    private int _valveNumber;

    public int ValveNumber
    {
        get { return _valveNumber; }
        set { SetProperty(ref _valveNumber, value); }
    }

    private int _valveSwitchingDelay;

    public int ValveSwitchingDelay
    {
        get { return _valveSwitchingDelay; }
        set { SetProperty(ref _valveSwitchingDelay, value); }
    }

    private int _valveSwitchingTime;

    public int ValveSwitchingTime
    {
        get { return _valveSwitchingTime; }
        set { SetProperty(ref _valveSwitchingTime, value); }
    }


    byte IPacket<byte>.Id => Id;
    byte IPacket<byte>.MaxLength => MaxLength;
}
