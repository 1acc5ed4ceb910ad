/*
 * Maps packet 70: a one-byte sign, five temperature values in tenths, and two times in sixtieths.
 * One Serialize pass reads or writes them in that order and raises Updated only after a read.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2;

public class BlockingPacket : NotifyPropertyChanged, IPacket<byte>
{
    private const int Id = 70;
    private static readonly byte MaxLength = new Lazy<byte>(() => new BlockingPacket().Length()).Value;
    
    private readonly double[] _tempValues = new double[5];
    
    private BlockingSign _sign;
    private double _crashWaitingTime;
    private double _waitingTime;

    /// <inheritdoc />
    public void Serialize(Wrapper wrapper)
    {
        wrapper.AsByte(() => Sign, sign => Sign = sign);
        
        for (var i = 0; i < _tempValues.Length; i++)
        {
            // Gives each lambda its own index. The loop variable i is shared by all iterations, so
            // lambdas run after the loop would otherwise all see i == 5.
            var i1 = i;
            wrapper.AsUInt16(() => _tempValues[i1] * 10, d => _tempValues[i1] = d / 10);
        }
        
        // The factor is 60 rather than 10, so a crash waiting time of 0.5 goes out as 30.
        wrapper.AsUInt16(() => CrashWaitingTime * 60, d => CrashWaitingTime = d / 60);
        wrapper.AsUInt16(() => WaitingTime * 60, d => WaitingTime = d / 60);
        
        if (wrapper is ReaderWrapper)
            PacketHelper.RaiseUpdated(Updated, this);
    }

    /// <inheritdoc />
    public event EventHandler? Updated;

    /// <summary>
    /// Returns the live array, so writing an element changes what is serialized but raises no
    /// PropertyChanged.
    /// </summary>
    public double[] TemperatureBlockings => _tempValues;

    public BlockingSign Sign
    {
        get => _sign;
        set => SetProperty(ref _sign, value);
    }

    public double CrashWaitingTime
    {
        get => _crashWaitingTime;
        set => SetProperty(ref _crashWaitingTime, value);
    }

    public double WaitingTime
    {
        get => _waitingTime;
        set => SetProperty(ref _waitingTime, value);
    }

    /// <inheritdoc />
    byte IPacket<byte>.Id => Id;

    /// <inheritdoc />
    byte IPacket<byte>.MaxLength => MaxLength;
}
