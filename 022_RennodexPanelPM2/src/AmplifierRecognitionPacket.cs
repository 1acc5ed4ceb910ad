 /*
  * Models packet 0x58, which describes fifteen amplifier detectors by physical address and by a
  * combined number and type. The constructor creates every Detector with its array position as
  * Index. Serialize then moves addresses and type bytes in two blocks, the first for detectors 0
  * to 7 and the second for 8 to 14. Helper getters and setters convert between those byte blocks
  * and the Detector objects, and Updated is raised after a read.
  */
 using System;
using System.Collections.Generic;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.Plugin.Common;

namespace Rennodex.Panel.PM2;

public class AmplifierRecognitionPacket : NotifyPropertyChanged, IPacket<byte>, IBinarySerializable
{
    private const byte Id = 0x58;

    private static readonly byte MaxLength = new Lazy<byte>(() => new AmplifierRecognitionPacket().Length()).Value;
    
    private readonly Detector[] _detectors = new Detector[15];
    
    public AmplifierRecognitionPacket()
    {
        for (int i = 0; i < _detectors.Length; i++)
        {
            _detectors[i] = new Detector { Index = (byte)i };
        }
    }
    
    public Detector[] Detectorrs => _detectors;

    public void Serialize(Wrapper wrapper)
    {
        wrapper.AsBytes(8, () => GetAddresses(0, 7), bytes => SetAddresses(bytes, 0, 7));
        wrapper.AsBytes(8, () => GetTypes(0, 7), bytes => SetTypes(bytes, 0, 7));
        // The second block of seven detectors is handled only when wrapper.Size exceeds 18;
        // otherwise detectors 8 to 14 keep their current values.
        if (wrapper.Size > 18)
        {
            wrapper.AsBytes(7, () => GetAddresses(8, 14), bytes => SetAddresses(bytes, 8, 14));
            wrapper.AsBytes(7, () => GetTypes(8, 14), bytes => SetTypes(bytes, 8, 14));
        }

        if (wrapper is ReaderWrapper)
        {
            PacketHelper.RaiseUpdated(Updated, this);
        }
    }

    /// <summary>
    /// from and to are inclusive and bytes[0] maps to detector from, so the block must hold at
    /// least to - from + 1 bytes.
    /// </summary>
    private void SetAddresses(byte[] bytes, int from, int to)
    {
        for (var i = from; i <= to; i++)
        {
            _detectors[i].PhysicalAddress = bytes[i - from];
        }
    }
    
    private byte[] GetAddresses(int from, int to)
    {
        var list = new List<byte>();

        for (var i = from; i <= to; i++)
        {
            list.Add(_detectors[i].PhysicalAddress);
        }

        return list.ToArray();
    }

    private void SetTypes(byte[] bytes, int from, int to)
    {
        for (var i = from; i <= to; i++)
        {
            var temp = bytes[i - from];

            var detector = _detectors[i];
            // The high nibble is Number and the low nibble is Type, so 0x35 gives Number 3 and
            // Type value 5.
            detector.Number = (byte)(temp >> 4);
            detector.Type = (AmplifierDetectors)(temp & 0b1111);
        }
    }

    private byte[] GetTypes(int from, int to)
    {
        var list = new List<byte>();

        for (var i = from; i <= to; i++)
        {
            // Only four bits each of Number and Type survive a round trip: a Number of 17 is
            // written as 1 in the high nibble.
            list.Add((byte)(_detectors[i].Number << 4 | (byte)_detectors[i].Type));
        }

        return list.ToArray();
    }
    
    byte IPacket<byte>.Id => Id;

    byte IPacket<byte>.MaxLength => MaxLength;

    public event EventHandler Updated;

    public class Detector : NotifyPropertyChanged
    {
        private byte _number;
        private byte _index;
        private byte _physicalAddress;

        private AmplifierDetectors _type = AmplifierDetectors.None;

        public AmplifierDetectors Type
        {
            get => _type;
            set => SetProperty(ref _type, value);
        }

        public byte Number
        {
            get => _number;
            set => SetProperty(ref _number, value, nameof(Number));
        }

        public byte Index
        {
            get => _index;
            set => SetProperty(ref _index, value, nameof(Index));
        }

        public byte PhysicalAddress
        {
            get => _physicalAddress;
            set => SetProperty(ref _physicalAddress, value);
        }
    }
}
