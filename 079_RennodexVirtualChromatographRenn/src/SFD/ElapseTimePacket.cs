/*
 * Holds two unsigned 32-bit counters, LampDElapseTime then LampWElapseTime, as observable
 * properties and passes them to a wrapper in that order; Id is fixed at 0x0E.
 */
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using Rennodex.Panel.Common.Helpers;
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;

namespace Rennodex.VirtualChromatograph.Rennodex.SFD
{
    internal class ElapseTimePacket : NotifyPropertyChanged, IPacket
    {

        public void Serialize(Wrapper wrapper)
        {
            // Both fields use AsUInt32, matching the uint properties, so each counter ranges from
            // 0 to 4294967295.
            wrapper.AsUInt32(() => LampDElapseTime, u => LampDElapseTime = u);
            wrapper.AsUInt32(() => LampWElapseTime, u => LampWElapseTime = u);
        }

        [IgnoreParameter]
        public byte Id { get { return 0x0E; } }


        /// <summary>
        /// Название свойства <see cref="LampDElapseTime"/>
        /// </summary>
        public const string LampDElapseTimePropertyName = "LampDElapseTime";
        /// <summary>
        /// Neither property carries an attribute, and both start at zero until set.
        /// </summary>
        private uint _lampDElapseTime = default(uint);
        public uint LampDElapseTime
        {
            get { return _lampDElapseTime; }

            set { SetProperty(ref _lampDElapseTime, value, LampDElapseTimePropertyName); }
        }

        /// <summary>
        /// Название свойства <see cref="LampWElapseTime"/>
        /// </summary>
        public const string LampWElapseTimePropertyName = "LampWElapseTime";
        private uint _lampWElapseTime = default(uint);
        public uint LampWElapseTime
        {
            get { return _lampWElapseTime; }

            set { SetProperty(ref _lampWElapseTime, value, LampWElapseTimePropertyName); }
        }
    }
}
