/*
 * Maps packet 71: five thermostat values, then six gas values, all 16-bit in tenths, followed by
 * two skipped bytes in both directions. A read overwrites all eleven values and clears the
 * manual-change flag.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2;

public class CoolingPacket : NotifyPropertyChanged, IPacket<byte>
{
    private const int Id = 71;
    private static readonly byte MaxLength = new Lazy<byte>(() => new CoolingPacket().Length()).Value;
    
    private readonly double[] _thermostatsValues = new double[5];
    private readonly double[] _gasValues = new double[6];
    private bool _isChangedManually;

    /// <inheritdoc />
    public void Serialize(Wrapper wrapper)
    {
        for (var i = 0; i < _thermostatsValues.Length; i++)
        {
            var i1 = i;
            wrapper.AsUInt16(() => _thermostatsValues[i1] * 10, d => _thermostatsValues[i1] = d / 10);
        }
        
        for (var i = 0; i < _gasValues.Length; i++)
        {
            var i1 = i;
            wrapper.AsUInt16(() => _gasValues[i1] * 10, d => _gasValues[i1] = d / 10);
        }
        
        // Steps over two bytes after the gas values without binding them to any property.
        wrapper.Skip(2);
        
        if (wrapper is ReaderWrapper)
        {
            // A value just read from the device replaces any local edit, so the flag is cleared
            // before Updated fires and handlers see it as false.
            IsChangedManually = false;
            PacketHelper.RaiseUpdated(Updated, this);
        }
    }

    /// <inheritdoc />
    public event EventHandler? Updated;

    /// <summary>
    /// Like GasValues, this exposes the live array. Element edits raise no PropertyChanged and do
    /// not set IsChangedManually.
    /// </summary>
    public double[] ThermostatsValues => _thermostatsValues;
    
    public double[] GasValues => _gasValues;
    
    public bool IsChangedManually
    {
        get => _isChangedManually;
        set => SetProperty(ref _isChangedManually, value);
    }

    /// <inheritdoc />
    byte IPacket<byte>.Id => Id;

    /// <inheritdoc />
    byte IPacket<byte>.MaxLength => MaxLength;
}
