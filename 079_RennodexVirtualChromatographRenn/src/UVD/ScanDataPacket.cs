/*
 * Holds one scan sample, handed to a Wrapper in the order Abs, Sam, Ref, WaveLength: a float, two
 * unsigned 32-bit values and a signed 16-bit value. The layout matches the signal packet's with a
 * wavelength added, and, like that packet, it raises no Updated event after a read.
 */
#region

using Rennodex.Panel.Common.Helpers;
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;

#endregion

namespace Rennodex.VirtualChromatograph.Rennodex.UVD
{
    internal class ScanDataPacket : NotifyPropertyChanged, IPacket
    {
        private const byte Id = 0x80;
        /// <summary>
        /// Applied only when a value is read in. The setter lambda multiplies by it, so a read of
        /// 0.01 becomes Abs 4.5, while the getter hands Abs out as stored.
        /// </summary>
        const float Coefficient = 450;
    
        [IgnoreParameter]
        byte IPacket.Id { get { return Id; } }
        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsSingle(() => this.Abs, f => this.Abs = f * Coefficient);
            wrapper.AsUInt32(() => this.Sam, u => this.Sam = u);
            wrapper.AsUInt32(() => this.Ref, u => this.Ref = u);
            wrapper.AsInt16(() => this.WaveLength, s => this.WaveLength = s);
        }
        
        [MeasuredParameter(Alias = "Abs")]
        public float Abs
        {
            get { return this._abs; }
            // Raises the change notification on every assignment without going through
            // SetProperty, as Sam and Ref do.
            set
            {
                this._abs = value;
                this.RaisePropertyChanged(AbsPropertyName);
            }
        }
        public const string AbsPropertyName = "Abs";
        private float _abs;

        [MeasuredParameter(Alias = "Sam")]
        public uint Sam
        {
            get { return this._sam; }
            set
            {
                this._sam = value;
                this.RaisePropertyChanged(SamPropertyName);
            }
        }
        public const string SamPropertyName = "Sam";
        private uint _sam;

        [MeasuredParameter(Alias = "Ref")]
        public uint Ref
        {
            get { return this._ref; }
            set
            {
                this._ref = value;
                this.RaisePropertyChanged(RefPropertyName);
            }
        }
        public const string RefPropertyName = "Ref";
        private uint _ref;

        /// <summary>
        /// Carries no MeasuredParameter attribute, unlike the other three properties, and notifies
        /// through SetProperty.
        /// </summary>
        public short WaveLength
        {
            get { return this._waveLength; }
            set { this.SetProperty(ref this._waveLength, value, WaveLengthPropertyName); }
        }
        public const string WaveLengthPropertyName = "WaveLength";
        private short _waveLength;
    }
}
