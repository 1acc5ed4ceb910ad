/*
 * Holds a wavelength range as two signed 16-bit values, WaveLengthStart then WaveLengthEnd, and
 * passes them to a wrapper in that order; Id is fixed at 0x08.
 */
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using Rennodex.Panel.Common.Helpers;
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;

namespace Rennodex.VirtualChromatograph.Rennodex.SFD
{
    internal class ScanPacket : NotifyPropertyChanged, IPacket
    {

        public void Serialize(Wrapper wrapper)
        {
            // AsInt16 is signed, unlike the unsigned WaveLength in the scan data packet, so each
            // end spans -32768 to 32767.
            wrapper.AsInt16(() => WaveLengthStart, s => WaveLengthStart = s);
            wrapper.AsInt16(() => WaveLengthEnd, s => WaveLengthEnd = s);
        }

        [IgnoreParameter]
        public byte Id { get { return 0x08; } }


        /// <summary>
        /// Название свойства <see cref="WaveLengthStart"/>
        /// </summary>
        public const string WaveLengthStartPropertyName = "WaveLengthStart";
        /// <summary>
        /// Both ends are stored as given and start at zero, so an unset packet describes the range
        /// 0 to 0.
        /// </summary>
        private short _waveLengthStart = default(short);
        [MeasuredParameter]
        public short WaveLengthStart
        {
            get { return _waveLengthStart; }

            set { SetProperty(ref _waveLengthStart, value, WaveLengthStartPropertyName); }
        }


        /// <summary>
        /// Название свойства <see cref="WaveLengthEnd"/>
        /// </summary>
        public const string WaveLengthEndPropertyName = "WaveLengthEnd";
        private short _waveLengthEnd = default(short);
        [MeasuredParameter]
        public short WaveLengthEnd
        {
            get { return _waveLengthEnd; }

            set { SetProperty(ref _waveLengthEnd, value, WaveLengthEndPropertyName); }
        }
    }
}
