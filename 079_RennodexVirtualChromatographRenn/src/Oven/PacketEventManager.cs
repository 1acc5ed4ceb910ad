/*
 * Lets a sender block until the device answers a given packet. WaitPacket creates or reuses a
 * manual-reset event keyed by that packet instance and clears it. Set, called from the receive
 * path, signals the event and reports whether one had been registered. Events stay registered for
 * the manager's lifetime.
 */
using System.Collections.Generic;
using System.Threading;
using Rennodex.VirtualChromatograph.Rennodex.Helpers;

namespace Rennodex.VirtualChromatograph.Rennodex.Oven
{
    class PacketEventManager
    {
        public ManualResetEvent WaitPacket(IPacket packet)
        {
            if (!_packetEvents.TryGetValue(packet,out var packetEvent))
            {
                _packetEvents[packet] = packetEvent = new ManualResetEvent(false);
            }
            packetEvent.Reset();
            return packetEvent;
        }

        public bool Set(IPacket packet)
        {
            if (packet == null) return false;
            if (_packetEvents.TryGetValue(packet, out var packetEvent))
            {
                packetEvent.Set();
                return true;
            }
            return false;
        }


        private readonly Dictionary<IPacket, ManualResetEvent> _packetEvents = new Dictionary<IPacket, ManualResetEvent>();
    }
}
