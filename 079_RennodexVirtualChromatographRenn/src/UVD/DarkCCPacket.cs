/*
 * Wraps a single byte, DarkCCState, which Serialize hands to the Wrapper for reading or writing;
 * no Updated event is raised, so changes surface only through the property's change notification.
 */
#region

using Rennodex.Panel.Common.Helpers;
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;

#endregion

namespace Rennodex.VirtualChromatograph.Rennodex.UVD
{
    internal class DarkCCPacket : NotifyPropertyChanged, IPacket
    {
        /// <summary>
        /// Public, unlike most packet identifiers here, so code outside the class can match on
        /// DarkCCPacket.Id.
        /// </summary>
        public const byte Id = 0x0A;

        [IgnoreParameter]
        byte IPacket.Id { get { return Id; } }
        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => this.DarkCCState, b => this.DarkCCState = b);
        }
        
        [MeasuredParameter(Alias = "DarkCCState")]
        public byte DarkCCState
        {
            get { return this._darkCcState; }
            set { this.SetProperty(ref this._darkCcState, value, DarkCCStatePropertyName); }
        }
        public const string DarkCCStatePropertyName = "DarkCCState";
        private byte _darkCcState;
    }
}
