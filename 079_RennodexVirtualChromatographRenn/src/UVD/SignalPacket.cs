/*
 * Holds one signal sample of three fields, Abs, Sam and Ref, exchanged with a Wrapper as a float
 * and two unsigned 32-bit values. Each setter writes its field directly and raises its change
 * notification, and no Updated event follows a read.
 */
#region

using Rennodex.Panel.Common.Helpers;
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;

#endregion

namespace Rennodex.VirtualChromatograph.Rennodex.UVD
{
    internal class SignalPacket : NotifyPropertyChanged, IPacket
    {
        private const byte Id = 0x04;
        /// <summary>
        /// Scales only incoming values. The Abs setter lambda multiplies by 450, so a read of 0.002
        /// stores 0.9, while the getter returns Abs unchanged for writing.
        /// </summary>
        const float Coefficient = 450;

        [IgnoreParameter]
        byte IPacket.Id { get { return Id; } }
        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsSingle(() => this.Abs, f => this.Abs = f * Coefficient);
            wrapper.AsUInt32(() => this.Sam, u => this.Sam = u);
            wrapper.AsUInt32(() => this.Ref, u => this.Ref = u);
        }
        
        [MeasuredParameter(Alias = "Abs")]
        public float Abs
        {
            get { return this._abs; }
            // Bypasses SetProperty and raises the notification on each assignment, as Sam and Ref
            // do below.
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
    }
}
