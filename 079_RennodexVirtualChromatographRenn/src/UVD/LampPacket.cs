/*
 * Maps a boolean lamp switch to a single byte in the wrapper. Serialize passes GetLampEnableValue
 * and SetLampEnableValue, converting true and false to 1 and 0 on the way out and any positive
 * value to true on the way in, then raises Updated after a read.
 */
#region

using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;

#endregion

namespace Rennodex.VirtualChromatograph.Rennodex.UVD
{
    internal class LampPacket : NotifyPropertyChanged, IPacket
    {
        private const byte Id = 0x05;

        [IgnoreParameter]
        byte IPacket.Id { get { return Id; } }
        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte<int>(this.GetLampEnableValue, this.SetLampEnableValue);
            if (wrapper as ReaderWrapper != null)
            {
                if (this.Updated != null) this.Updated(this);
            }
        }

        [ConfigParameter(Alias = "LampEnable")]
        public bool LampEnable
        {
            get { return this._lampEnable; }
            set { this.SetProperty(ref this._lampEnable, value, LampEnablePropertyName); }
        }
        public const string LampEnablePropertyName = "LampEnable";
        private bool _lampEnable;

        public event Action<IPacket> Updated;

        private int GetLampEnableValue()
        {
            if (!this.LampEnable)
            {
                return 0;
            }

            return 1;
        }

        private void SetLampEnableValue(int i)
        {
            // Any positive value enables: a read value of 2 sets LampEnable to true and is handed
            // back as 1 on the next write, while 0 disables.
            this.LampEnable = i > 0;
        }
    }
}
