/*
 * Sends or receives a wavelength program as a count byte followed by five-byte segments: time in
 * tenths, wavelength and a zero-after flag. On read, Program is resized to the received count
 * before each segment reads itself, so existing WaveLengthProgram objects are reused.
 */
using System;
using System.Collections.Generic;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.VirtualChromatograph.EasySep.UVD
{
    internal class WaveLengthProgramPacket : NotifyPropertyChanged, IPacket<byte>, IBinarySerializable
    {
        private readonly List<WaveLengthProgram> _program = new List<WaveLengthProgram>();

        internal const byte ID = 0x45;

        public List<WaveLengthProgram> Program => _program;

        public void Serialize(Wrapper wrapper)
        {
            byte count = (byte) _program.Count;

            wrapper.AsByte(() => count, b => count = b);

            // Adding or trimming at the end makes the list length equal the count, so the foreach
            // below handles exactly that many segments.
            if (wrapper is ReaderWrapper)
            {
                while (_program.Count < count)
                    _program.Add(new WaveLengthProgram());

                while (_program.Count > count)
                    _program.RemoveAt(_program.Count - 1);
            }

            foreach (var segment in _program)
                segment.Serialize(wrapper);
        }

        public byte Id => ID;

        /// <summary>
        /// For example, three segments give 3*5 + 1 + 4 = 20.
        /// </summary>
        public byte MaxLength => (byte) (_program.Count*5 + 1 + 4);

        public event EventHandler Updated;

        internal class WaveLengthProgram
        {
            public double Time { get; set; }

            public ushort WaveLength { get; set; }

            public byte ZeroAfter { get; set; }

            public void Serialize(Wrapper wrapper)
            {
                // Time travels in tenths: 12.3 is handed to the writer as 123, and a received
                // value is divided by ten.
                wrapper.AsUInt16(() => Time*10, d => Time = d/10);
                wrapper.AsUInt16(() => WaveLength, u => WaveLength = u);
                wrapper.AsByte(() => ZeroAfter, b => ZeroAfter = b);
            }
        }
    }
}
