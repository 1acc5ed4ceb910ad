using System.Collections.Generic;
using System.Linq;
using Rennodex.Panel.MelsaNia.Helpers;
using Rennodex.Panel.MelsaNia.Model;

namespace Rennodex.Panel.MelsaNia
{
    /// <summary>
    /// Packet of one heater: each heater has its own instance with the same M/P/C, and the heater
    /// byte of the body tells which one a received packet is. The heater byte is not always first,
    /// so the body is read once into a fresh instance to learn it.
    /// </summary>
    abstract class HeaterPacketBase : PacketBase, IExtraIdPacket
    {
        public string HeaterPropertyName = "Heater";

        Heaters _heater;

        public Heaters Heater
        {
            get => _heater;
            set => SetProperty_NetCore(ref _heater, value, HeaterPropertyName);
        }

        protected abstract HeaterPacketBase GetNewInstance();

        public IPacket SelectPacket(IEnumerable<IPacket> source, Wrapper wrapper)
        {
            var probe = GetNewInstance();
            var start = wrapper.Position;
            probe.Serialize(wrapper);
            wrapper.Back((int)(wrapper.Position - start));
            return source.OfType<HeaterPacketBase>().FirstOrDefault(p => p.GetType() == GetType() && p.Heater == probe.Heater);
        }
    }
}
