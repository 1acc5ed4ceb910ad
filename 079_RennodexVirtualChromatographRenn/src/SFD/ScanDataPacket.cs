/*
 * Holds one scan reading: a float Abs, two unsigned 32-bit values Sam and Ref, and an unsigned
 * 16-bit WaveLength, all marked MeasuredParameter. Serialize passes them to a wrapper as getter
 * and setter pairs in that order, and Id is fixed at 0x80.
 */
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using Rennodex.Panel.Common.Helpers;
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;

namespace Rennodex.VirtualChromatograph.Rennodex.SFD
{
    internal class ScanDataPacket : NotifyPropertyChanged, IPacket
    {

        public void Serialize(Wrapper wrapper)
        {
            // The float comes first and the 16-bit WaveLength last; the wrapper's reads and writes
            // follow this sequence, so changing it changes the layout for every caller.
            wrapper.AsSingle(() => Abs, f => Abs = f);
            wrapper.AsUInt32(() => Sam, u => Sam = u);
            wrapper.AsUInt32(() => Ref, u => Ref = u);
            wrapper.AsUInt16(() => WaveLength, u => WaveLength = u);
        }

        [IgnoreParameter]
        public byte Id { get { return 0x80; } }

        /// <summary>
        /// Название свойства <see cref="Abs"/>
        /// </summary>
        public const string AbsPropertyName = "Abs";
        /// <summary>
        /// Abs is the only floating-point field in these packets; every other field is an integer
        /// type.
        /// </summary>
        private float _abs = default(float);
        [MeasuredParameter]
        public float Abs
        {
            get { return _abs; }

            set { SetProperty(ref _abs, value, AbsPropertyName); }
        }


        /// <summary>
        /// Название свойства <see cref="Sam"/>
        /// </summary>
        public const string SamPropertyName = "Sam";
        private uint _sam = default(uint);
        [MeasuredParameter]
        public uint Sam
        {
            get { return _sam; }

            set { SetProperty(ref _sam, value, SamPropertyName); }
        }


        /// <summary>
        /// Название свойства <see cref="Ref"/>
        /// </summary>
        public const string RefPropertyName = "Ref";
        private uint _ref = default(uint);
        [MeasuredParameter]
        public uint Ref
        {
            get { return _ref; }

            set { SetProperty(ref _ref, value, RefPropertyName); }
        }


        /// <summary>
        /// This string must equal the property name, since SetProperty receives it in place of the
        /// name itself.
        /// </summary>
        public const string WaveLengthPropertyName = "WaveLength";
        private ushort _waveLength = default(ushort);
        [MeasuredParameter]
        public ushort WaveLength
        {
            get { return _waveLength; }

            set { SetProperty(ref _waveLength, value, WaveLengthPropertyName); }
        }
    }
}
