/*
 * Maps packet 72: the wake-up time as a raw 16-bit value, a method number byte, and the wake-up
 * date as a raw 16-bit value, in that order. Updated is raised after a read.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2;

public class SleepPacket : NotifyPropertyChanged, IPacket<byte>
{
    private const int Id = 72;
    private static readonly byte MaxLength = new Lazy<byte>(() => new SleepPacket().Length()).Value;
    
    private ushort _wakeupTime;
    private byte _methodNumber;
    private ushort _wakeupDate;

    /// <inheritdoc />
    public void Serialize(Wrapper wrapper)
    {
        // No factor is applied to these three fields, so the properties hold exactly the integers
        // on the wire, and callers decide how to interpret time and date.
        wrapper.AsUInt16(() => WakeupTime, d => WakeupTime = d);
        wrapper.AsByte(() => MethodNumber, b => MethodNumber = b);
        wrapper.AsUInt16(() => WakeupDate, d => WakeupDate = d);
        
        if (wrapper is ReaderWrapper)
            PacketHelper.RaiseUpdated(Updated, this);
    }

    /// <inheritdoc />
    public event EventHandler? Updated;

    public ushort WakeupTime
    {
        get => _wakeupTime;
        set => SetProperty(ref _wakeupTime, value);
    }

    public byte MethodNumber
    {
        get => _methodNumber;
        set => SetProperty(ref _methodNumber, value);
    }

    public ushort WakeupDate
    {
        get => _wakeupDate;
        set => SetProperty(ref _wakeupDate, value);
    }

    /// <inheritdoc />
    byte IPacket<byte>.Id => Id;

    /// <inheritdoc />
    byte IPacket<byte>.MaxLength => MaxLength;
}
