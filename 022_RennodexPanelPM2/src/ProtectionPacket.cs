 /*
  * Models packet 0x5B: a date that is both written and read, plus a second date and an active flag
  * that are only read. Serialize writes just the three day, month and year bytes and then stops.
  * When reading, it goes on to RealDay, RealMonth, RealYear and IsActive, then raises Updated. Day
  * and month setters clamp through ToRange, so stored values stay within 1 to 31 and 1 to 12.
  */
 using System;
using System.Runtime.CompilerServices;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.Plugin.Common;

namespace Rennodex.Panel.PM2;

public class ProtectionPacket: NotifyPropertyChanged, IPacket<byte>, IBinarySerializable
{
    private const byte Id = 0x5B;

    private static readonly byte MaxLength = new Lazy<byte>(() =>new ProtectionPacket().Length()).Value;

    /// <summary>
    /// Day and month start at 1 so they sit inside their clamped ranges; years start at 0.
    /// </summary>
    private byte _day = 1;
    private byte _month = 1;
    private byte _year;

    private byte _realDay = 1;
    private byte _realMonth = 1;
    private byte _realYear;
    private bool _isActive;

    public void Serialize(Wrapper wrapper)
    {
        wrapper.AsByte(() => Day, b => Day = b);
        wrapper.AsByte(() => Month, b => Month = b);
        wrapper.AsByte(() => Year, b => Year = b);
        
        if (wrapper is WriterWrapper)
        {
            return;
        }
        
        wrapper.AsByte(() => RealDay, b => RealDay = b);
        wrapper.AsByte(() => RealMonth, b => RealMonth = b);
        wrapper.AsByte(() => RealYear, b => RealYear = b);
        wrapper.AsByte(() => IsActive, b => IsActive = b);
        if (wrapper is ReaderWrapper)
        {
            PacketHelper.RaiseUpdated(Updated, this);
        }
    }
    
    public new event EventHandler Updated;

    public byte Day
    {
        get => _day;
        set => SetProperty(ref _day, ToRange(value, 1, 31));
    }
    
    public byte Month
    {
        get => _month;
        set => SetProperty(ref _month, ToRange(value, 1, 12));
    }
    
    public byte Year
    {
        get => _year;
        set => SetProperty(ref _year, value);
    }

    public byte RealDay
    {
        get => _realDay;
        set => SetProperty(ref _realDay, ToRange(value, 1, 31));
    }
    
    public byte RealMonth
    {
        get => _realMonth;
        set => SetProperty(ref _realMonth, ToRange(value, 1, 12));
    }
    
    public byte RealYear
    {
        get => _realYear;
        set => SetProperty(ref _realYear, value);
    }
    
    public bool IsActive
    {
        get => _isActive;
        set => SetProperty(ref _isActive, value);
    }

    byte IPacket<byte>.Id => Id;

    byte IPacket<byte>.MaxLength => MaxLength;

    /// <summary>
    /// Out-of-range values are clamped rather than rejected: setting Day to 0 stores 1, and setting
    /// it to 40 stores 31.
    /// </summary>
    private static byte ToRange(byte source, byte min, byte max) => Math.Max(Math.Min(source, max), min);
}
