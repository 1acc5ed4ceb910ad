/*
 * Identifies itself by Id 0x09 alone. Serialize passes no fields to the wrapper, so reading or
 * writing it touches no state.
 */
#region

using Rennodex.Panel.Common.Helpers;
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;

#endregion

namespace Rennodex.VirtualChromatograph.Rennodex.UVD
{
    internal class ZeroPacket : NotifyPropertyChanged, IPacket
    {
        private const byte Id = 0x09;

        [IgnoreParameter]
        byte IPacket.Id { get { return Id; } }
        public void Serialize(Wrapper wrapper)
        {
        }
    }
}
