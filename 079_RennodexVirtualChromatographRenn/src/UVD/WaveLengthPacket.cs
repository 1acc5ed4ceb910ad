/*
 * Exchanges one signed 16-bit wavelength with a Wrapper. When the wrapper is a ReaderWrapper, it
 * raises Updated once the new value is stored, so subscribers can act on a freshly read value.
 */
#region

using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;

#endregion

namespace Rennodex.VirtualChromatograph.Rennodex.UVD
{
    internal class WaveLengthPacket : NotifyPropertyChanged, IPacket
    {
        private const byte Id = 0x03;

        [IgnoreParameter]
        byte IPacket.Id { get { return Id; } }
        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsInt16(() => this.WaveLength, s => this.WaveLength = s);
            if (wrapper as ReaderWrapper != null)
            {
                if (this.Updated != null) this.Updated(this);
            }
        }

        /// <summary>
        /// Marked ModeParameter, the only such property in these packets, rather than
        /// ConfigParameter or MeasuredParameter.
        /// </summary>
        [ModeParameter(Alias = "WaveLength")]
        public short WaveLength
        {
            get { return this._waveLength; }
            set { this.SetProperty(ref this._waveLength, value, WaveLengthPropertyName); }
        }
        public const string WaveLengthPropertyName = "WaveLength";
        private short _waveLength;

        public event Action<IPacket> Updated;
    }
}
