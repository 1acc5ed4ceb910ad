/*
 * Maps packet 74, with one instance per heater. The heater byte comes first and also works as a
 * second key, so SelectPacket and IsEqualsWith let several instances share the same id. Twelve
 * program values follow as 16-bit integers.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2;

public class TemperatureProgrammingPacket : NotifyPropertyChanged, IExtraIdPacket<byte>
{
    private const int Id = 74;
    private static readonly byte MaxLength = new Lazy<byte>(() => new TemperatureProgrammingPacket().Length()).Value;
    
    private Thermostats _heater;
    private double[] _program = new double[12];

    /// <inheritdoc />
    public void Serialize(Wrapper wrapper)
    {
        wrapper.AsByte(() => Heater, h => Heater = h);

        for (var i = 0; i < Program.Length; i++)
        {
            var i1 = i;
            // Indices 0, 3, 6 and 9 are stored in sixtieths and the rest in tenths, giving four
            // groups of three. For example, Program[0] = 1.5 goes out as 90 and Program[1] = 120
            // goes out as 1200.
            if (i % 3 == 0)
                wrapper.AsUInt16(() => Program[i1] * 60, d => Program[i1] = d / 60);
            else
                wrapper.AsUInt16(() => Program[i1] * 10, d => Program[i1] = d / 10);
        }
            
        if (wrapper is ReaderWrapper)
            PacketHelper.RaiseUpdated(Updated, this);
    }

    /// <inheritdoc />
    public event EventHandler? Updated;

    public Thermostats Heater
    {
        get => _heater;
        set => SetProperty(ref _heater, value);
    }
    
    public double[] Program
    {
        get => _program;
        set => SetProperty(ref _program, value);
    }

    /// <inheritdoc />
    byte IPacket<byte>.Id => Id;

    /// <inheritdoc />
    byte IPacket<byte>.MaxLength => MaxLength;

    /// <inheritdoc />
    IPacket<byte> IExtraIdPacket<byte>.SelectPacket(IEnumerable<IPacket<byte>> source, Wrapper wrapper)
    {
        var heater = Thermostats.Oven;
        // Oven is only the start value, since reading the heater byte overwrites it. Back(1) then
        // rewinds so the chosen packet's Serialize reads that byte again.
        wrapper.AsByte(() => heater, thermostats => heater = thermostats);
        wrapper.Back(1);
        
        // Returns the packet from source whose heater matches. If none matches, the result is
        // null.
        return source.OfType<TemperatureProgrammingPacket>().FirstOrDefault(p => p.Heater == heater)!;
    }

    /// <inheritdoc />
    bool IExtraIdPacket<byte>.IsEqualsWith(IPacket<byte> packet)
    {
        // Matching on Heater as well as type keeps packets for different heaters apart although
        // they share the same id.
        return packet is TemperatureProgrammingPacket temperatureProgrammingPacket && temperatureProgrammingPacket.Heater == Heater;
    }
}
