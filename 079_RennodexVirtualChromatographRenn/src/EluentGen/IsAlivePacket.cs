/*
 * Keepalive packet with identifier 0x99 and an empty payload, which Device sends once per second
 * while connected.
 */
using System;
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Helpers;

namespace Rennodex.VirtualChromatograph.Rennodex.EluentGen
{
    public class IsAlivePacket : NotifyPropertyChanged, IPacket
    {
        private const Byte ID = 0x99;

        public void Serialize(Wrapper wrapper)
        {
            
        }

        public Byte Id
        {
            get { return ID; }
        }
    }
}
