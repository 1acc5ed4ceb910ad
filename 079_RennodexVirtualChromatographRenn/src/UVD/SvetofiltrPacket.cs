/*
 * Exchanges one on/off switch, SvetofiltrEnable, as a single byte. Serialize lets the wrapper read
 * GetSvetofiltrEnableValue and write through SetSvetofiltrEnableValue, and after a read it raises
 * Updated with this packet.
 */
#region

using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;

#endregion

namespace Rennodex.VirtualChromatograph.Rennodex.UVD
{
    internal class SvetofiltrPacket : NotifyPropertyChanged, IPacket
    {
        private const byte Id = 0x06;

        [IgnoreParameter]
        byte IPacket.Id { get { return Id; } }
        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte<int>(this.GetSvetofiltrEnableValue, this.SetSvetofiltrEnableValue);
            if (wrapper as ReaderWrapper != null)
            {
                if (this.Updated != null) this.Updated(this);
            }
        }

        public event Action<IPacket> Updated;

        [ConfigParameter(Alias = "SvetofiltrEnable")]
        public bool SvetofiltrEnable
        {
            get { return this._svetofiltrEnable; }
            set { this.SetProperty(ref this._svetofiltrEnable, value, SvetofiltrEnablePropertyName); }
        }
        public const string SvetofiltrEnablePropertyName = "SvetofiltrEnable";
        private bool _svetofiltrEnable;

        /// <summary>
        /// Turns the flag into the integer the wrapper handles as a byte: true gives 1 and false
        /// gives 0.
        /// </summary>
        private int GetSvetofiltrEnableValue()
        {
            if (!this.SvetofiltrEnable)
            {
                return 0;
            }

            return 1;
        }

        private void SetSvetofiltrEnableValue(int i)
        {
            // Any value above zero counts as enabled, so 1 and 255 both give true, and 0 gives
            // false.
            this.SvetofiltrEnable = i > 0;
        }
    }
}
