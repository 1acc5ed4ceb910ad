/*
 * Maps packet 69 onto eight bindable values. One Serialize method both writes and reads, because
 * each wrapper call pairs a getter used for writing with a setter used for reading. Every field
 * goes on the wire as a 16-bit unsigned value scaled to an integer, in the order of the calls.
 * Updated is raised only after a read, so listeners see the whole decoded packet.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2;

public class AfterBlowingPacket : NotifyPropertyChanged, IPacket<byte>
{
    private const int Id = 69;
    /// <summary>
    /// Lazy.Value is taken at once during static initialization, so a throwaway instance is built
    /// and its Length() result becomes the size for every instance.
    /// </summary>
    private static readonly byte MaxLength = new Lazy<byte>(() => new AfterBlowingPacket().Length()).Value;
    
    private double _blowingTime;
    private double _ovenTemperature;
    private double _makeUpGas1;
    private double _makeUpGas2;
    private double _makeUpGas3;
    private double _makeUpGas4;
    private double _makeUpGas5;
    private double _makeUpGas6;

    /// <inheritdoc />
    public void Serialize(Wrapper wrapper)
    {
        // Stored in sixtieths: 2.5 goes out as 150, and 150 read back gives 150 / 60 = 2.5.
        wrapper.AsUInt16(() => BlowingTime * 60, d => BlowingTime = d / 60);
        // This value and the six gas values are stored in tenths: 37.4 goes out as 374 and comes
        // back as 374 / 10.
        wrapper.AsUInt16(() => OvenTemperature * 10, d => OvenTemperature = d / 10);
        wrapper.AsUInt16(() => MakeUpGas1 * 10, d => MakeUpGas1 = d / 10);
        wrapper.AsUInt16(() => MakeUpGas2 * 10, d => MakeUpGas2 = d / 10);
        wrapper.AsUInt16(() => MakeUpGas3 * 10, d => MakeUpGas3 = d / 10);
        wrapper.AsUInt16(() => MakeUpGas4 * 10, d => MakeUpGas4 = d / 10);
        wrapper.AsUInt16(() => MakeUpGas5 * 10, d => MakeUpGas5 = d / 10);
        wrapper.AsUInt16(() => MakeUpGas6 * 10, d => MakeUpGas6 = d / 10);
        
        if (wrapper is ReaderWrapper)
            PacketHelper.RaiseUpdated(Updated, this);
    }

    /// <inheritdoc />
    public event EventHandler? Updated;

    public double BlowingTime
    {
        get => _blowingTime;
        set => SetProperty(ref _blowingTime, value);
    }

    public double OvenTemperature
    {
        get => _ovenTemperature;
        set => SetProperty(ref _ovenTemperature, value);
    }

    public double MakeUpGas1
    {
        get => _makeUpGas1;
        set => SetProperty(ref _makeUpGas1, value);
    }

    public double MakeUpGas2
    {
        get => _makeUpGas2;
        set => SetProperty(ref _makeUpGas2, value);
    }

    public double MakeUpGas3
    {
        get => _makeUpGas3;
        set => SetProperty(ref _makeUpGas3, value);
    }

    public double MakeUpGas4
    {
        get => _makeUpGas4;
        set => SetProperty(ref _makeUpGas4, value);
    }

    public double MakeUpGas5
    {
        get => _makeUpGas5;
        set => SetProperty(ref _makeUpGas5, value);
    }

    public double MakeUpGas6
    {
        get => _makeUpGas6;
        set => SetProperty(ref _makeUpGas6, value);
    }

    /// <inheritdoc />
    byte IPacket<byte>.Id => Id;

    /// <inheritdoc />
    byte IPacket<byte>.MaxLength => MaxLength;
}
