 /*
  * Holds two scaled voltage readings and two power flags for packet 0x5C. One Serialize pass maps
  * them to or from bytes depending on the wrapper type, and raises Updated only after a read.
  */
 using System;
using System.Runtime.CompilerServices;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.Plugin.Common;

namespace Rennodex.Panel.PM2;

public class AdditionalDetectorsPacket : NotifyPropertyChanged, IPacket<byte>, IBinarySerializable
{
    private const byte Id = 0x5C;

    private static readonly byte MaxLength = new Lazy<byte>(() => new AdditionalDetectorsPacket().Length()).Value;
    
    private readonly double[] _hidsVoltage = new double[2];
    private readonly bool[] _hidsPower = new bool[2];

    public void Serialize(Wrapper wrapper)
    {
        // Voltages travel as tenths in an unsigned 16-bit value: 12.3 becomes 123, and 123 read
        // back becomes 12.3.
        wrapper.AsUInt16(() => HidsVoltage[0] * 10d, d => HidsVoltage[0] = d / 10d);
        wrapper.AsUInt16(() => HidsVoltage[1] * 10d, d => HidsVoltage[1] = d / 10d);
        // Both flags share one byte, the first in bit 1 and the second in bit 0, so a byte of 2
        // reads back as true, false.
        wrapper.AsByte(() => (HidsPower[0] ? 0b10 : 0) | (HidsPower[1] ? 0b01 : 0), i =>
        {
            HidsPower[0] = (i & 0b10) == 0b10;
            HidsPower[1] = (i & 0b01) == 0b01;
        });

        if (wrapper is ReaderWrapper)
        {
            PacketHelper.RaiseUpdated(Updated, this);
        }
    }
    
    public double[] HidsVoltage => _hidsVoltage;
    
    public bool[] HidsPower => _hidsPower;
    
    byte IPacket<byte>.Id => Id;

    byte IPacket<byte>.MaxLength => MaxLength;
    
    public new event EventHandler Updated;
}
