/*
 * Carries five configuration fields between this object and a Wrapper, passing a getter and setter
 * per field so one Serialize covers reading and writing. Unlike the calibration, lamp and
 * wavelength packets, it has no Updated event, so a read surfaces only through per-property change
 * notifications from SetProperty.
 */
#region

using Rennodex.Panel.Common.Helpers;
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;

#endregion

namespace Rennodex.VirtualChromatograph.Rennodex.UVD
{
    internal class ConfigPacket : NotifyPropertyChanged, IPacket
    {
        private const byte Id = 0x02;

        [IgnoreParameter]
        byte IPacket.Id { get { return Id; } }
        public void Serialize(Wrapper wrapper)
        {
            // The wrapper receives a byte, an unsigned 16-bit value, a 32-bit float and two
            // unsigned 16-bit values, in exactly this order.
            wrapper.AsByte(() => this.TimeConst, b => this.TimeConst = b);
            wrapper.AsUInt16(() => this.Unknown, u => this.Unknown = u);
            wrapper.AsSingle(() => this.Gain, f => this.Gain = f);
            wrapper.AsUInt16(() => this.SamConfig, u => this.SamConfig = u);
            wrapper.AsUInt16(() => this.RefConfig, u => this.RefConfig = u);
        }
    
        /// <summary>
        /// Every property here is marked ConfigParameter, in contrast to the MeasuredParameter
        /// marking on the calibration, scan and signal packets.
        /// </summary>
        [ConfigParameter(Alias = "TimeConst")]
        public byte TimeConst
        {
            get { return this._timeConst; }
            set { this.SetProperty(ref this._timeConst, value, TimeConstPropertyName); }
        }
        public const string TimeConstPropertyName = "TimeConst";
        private byte _timeConst;
    
        [ConfigParameter(Alias = "Unknown")]
        public ushort Unknown
        {
            get { return this._unknown; }
            set { this.SetProperty(ref this._unknown, value, UnknownPropertyName); }
        }
        public const string UnknownPropertyName = "Unknown";
        private ushort _unknown;
    
        [ConfigParameter(Alias = "Gain")]
        public float Gain
        {
            get { return this._gain; }
            set { this.SetProperty(ref this._gain, value, GainPropertyName); }
        }
        public const string GainPropertyName = "Gain";
        private float _gain;
    
        [ConfigParameter(Alias = "SamConfig")]
        public ushort SamConfig
        {
            get { return this._samConfig; }
            set { this.SetProperty(ref this._samConfig, value, SamPropertyName); }
        }
        /// <summary>
        /// The constant's name differs from the property's, but its value must stay equal to the
        /// property name, because SetProperty reports changes under this string.
        /// </summary>
        public const string SamPropertyName = "SamConfig";
        private ushort _samConfig;
    
        [ConfigParameter(Alias = "RefConfig")]
        public ushort RefConfig
        {
            get { return this._refConfig; }
            set { this.SetProperty(ref this._refConfig, value, RefPropertyName); }
        }
        public const string RefPropertyName = "RefConfig";
        private ushort _refConfig;
    }
}
