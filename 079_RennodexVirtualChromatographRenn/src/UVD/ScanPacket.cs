/*
 * Holds two signed 16-bit wavelengths and an unsigned 16-bit mark, handed to a Wrapper in the
 * order WaveLengthI, WaveLengthII, Mark through getter and setter pairs, so one Serialize covers
 * reading and writing. Every property is marked MeasuredParameter and notifies through
 * SetProperty; no Updated event follows a read.
 */
#region

using Rennodex.Panel.Common.Helpers;
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;

#endregion

namespace Rennodex.VirtualChromatograph.Rennodex.UVD
{
    internal class ScanPacket : NotifyPropertyChanged, IPacket
    {
        private const byte Id = 0x08;

        [IgnoreParameter]
        byte IPacket.Id { get { return Id; } }
        /// <summary>
        /// Both wavelength fields are signed, so they span -32768 to 32767, while Mark is unsigned
        /// and spans 0 to 65535.
        /// </summary>
        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsInt16(() => this.WaveLengthI, s => this.WaveLengthI = s);
            wrapper.AsInt16(() => this.WaveLengthII, s => this.WaveLengthII = s);
            wrapper.AsUInt16(() => this.Mark, u => this.Mark = u);
        }
        
        [MeasuredParameter(Alias = "WaveLengthI")]
        public short WaveLengthI
        {
            get { return this._waveLengthI; }
            set { this.SetProperty(ref this._waveLengthI, value, WaveLengthIPropertyName); }
        }
        public const string WaveLengthIPropertyName = "WaveLengthI";
        private short _waveLengthI;

        [MeasuredParameter(Alias = "WaveLengthII")]
        public short WaveLengthII
        {
            get { return this._waveLengthIi; }
            set { this.SetProperty(ref this._waveLengthIi, value, WaveLengthIIPropertyName); }
        }
        public const string WaveLengthIIPropertyName = "WaveLengthII";
        private short _waveLengthIi;

        [MeasuredParameter(Alias = "Mark")]
        public ushort Mark
        {
            get { return this._mark; }
            set { this.SetProperty(ref this._mark, value, MarkPropertyName); }
        }
        public const string MarkPropertyName = "Mark";
        private ushort _mark;
    }
}
