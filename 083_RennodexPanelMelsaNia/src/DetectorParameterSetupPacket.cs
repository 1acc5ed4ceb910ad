/*
 * A packet with C 0x20 and the constructor's detector code as P. Its body is one byte (IsFlameOn)
 * followed by two 16-bit words (Current, then W3), five bytes after the M/P/C header. Serialize
 * handles both directions, choosing by wrapper type.
 */
using System.Collections.Generic;
using System.Linq;
using Rennodex.Panel.MelsaNia.Helpers;
using Rennodex.Panel.MelsaNia.Model;

namespace Rennodex.Panel.MelsaNia
{
    /// <summary>
    /// Parameter setup of one detector: the flame switch, the current and the polarity/range word.
    /// </summary>
    class DetectorParameterSetupPacket : PacketBase
    {
        private readonly byte _detectorCode;

        public DetectorParameterSetupPacket(byte detectorCode)
        {
            _detectorCode = detectorCode;
        }

        protected override byte P => _detectorCode;
        protected override byte C => 0x20;

        public override void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => IsFlameOn, b => IsFlameOn = b);
            // This call order is the body layout: byte 0 is IsFlameOn, bytes 1–2 are Current and
            // bytes 3–4 are W3. With the serializer's little-endian order, a Current of 0x0102
            // goes out as 02 01.
            wrapper.AsUInt16(() => Current, u => Current = u);
            wrapper.AsUInt16(() => W3, u => W3 = u);
            if (wrapper is ReaderWrapper)
            {
                // Raised once after all three fields are read.
                RaiseUpdated();
            }
        }

        byte _isFlameOn;

        public byte IsFlameOn
        {
            get => _isFlameOn;
            set => SetProperty(ref _isFlameOn, value);
        }

        ushort _current;

        public ushort Current
        {
            get => _current;
            set => SetProperty(ref _current, value);
        }

        ushort _w3;

        public ushort W3
        {
            get => _w3;
            set => SetProperty(ref _w3, value);
        }
    }
}
