 /*
  * Models packet 0x5A as five heaters, each with a type, a power byte and a spiral resistance.
  * Serialize walks the heaters in array order, so the layout is four bytes per heater and twenty
  * in all, and it raises Updated after a read.
  */
 using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.Plugin.Common;

namespace Rennodex.Panel.PM2;

public class HeatersPacket : NotifyPropertyChanged, IPacket<byte>, IBinarySerializable
{
    internal const byte Id = 0x5A;

    private static readonly byte MaxLength = new Lazy<byte>(() =>new HeatersPacket().Length()).Value;

    private readonly Heater[] _heaters = new Heater[5];

    public HeatersPacket()
    {
        // Every slot is filled here, so Serialize and Heaters never meet a null entry.
        for (int i = 0; i < _heaters.Length; i++)
        {
            _heaters[i] = new Heater();
        }
    }

    internal bool IsInitialized { get; set; }

    public Heater[] Heaters => _heaters;

    public void Serialize(Wrapper wrapper)
    {
        foreach (var heater in _heaters)
        {
            // Each pair of lambdas captures this heater, so a read stores its values into the
            // matching slot.
            var tmpHeater = heater;
            wrapper.AsByte(() => tmpHeater.Type, b => tmpHeater.Type = b);
            wrapper.AsByte(() => tmpHeater.Power, b => tmpHeater.Power = b);
            // Resistance is carried in tenths: 4.7 is sent as 47, and 47 read back becomes 4.7.
            wrapper.AsUInt16(() => tmpHeater.SpiralResistance * 10d, d => tmpHeater.SpiralResistance = d / 10d);
        }

        if (wrapper is ReaderWrapper)
        {
            PacketHelper.RaiseUpdated(Updated, this);
        }
    }

    byte IPacket<byte>.Id => Id;

    byte IPacket<byte>.MaxLength => MaxLength;

    public event EventHandler Updated;
    
    public class Heater : NotifyPropertyChanged
    {
        private byte _type;
        private byte _power;
        private double _spiralResistance;
        
        public byte Type
        {
            get => _type;
            set => SetProperty(ref _type, value);
        }

        public byte Power
        {
            get => _power;
            set => SetProperty(ref _power, value);
        }

        public double SpiralResistance
        {
            get => _spiralResistance;
            set => SetProperty(ref _spiralResistance, value);
        }
    }
}
