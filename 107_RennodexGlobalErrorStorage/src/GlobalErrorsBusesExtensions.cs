namespace Rennodex.GlobalError.Storage
{
    public static class GlobalErrorsBusesExtensions
    {
        /// <summary>
        /// The bus of a channel (0 to 3), or null for a channel that has none.
        /// </summary>
        public static GlobalErrorsBus Get(this GlobalErrorsBuses buses, int channel)
        {
            var items = buses.Items;
            return channel >= 0 && channel < items.Length ? items[channel] : null;
        }
    }
}

namespace Rennodex.GlobalError.Storage
{
    public static class GlobalErrorsBusExtensions
    {
        /// <summary>
        /// True when any of the bus's three registers has a bit set that its mask lets through.
        /// </summary>
        public static bool HasError(this GlobalErrorsBus bus, uint panelMask, uint analyticMask, uint analogTransmitterMask)
        {
            return (bus.Panel & panelMask) != 0 || (bus.Analytic & analyticMask) != 0 || (bus.AnalogTransmitter & analogTransmitterMask) != 0;
        }

        /// <summary>
        /// Replaces the owner's register with what update makes of it.
        /// </summary>
        public static void Update(this GlobalErrorsBus bus, GlobalErrorOwner owner, System.Func<uint, uint> update)
        {
            lock (bus)
            {
                switch (owner)
                {
                    case GlobalErrorOwner.Panel:
                        bus.Panel = update(bus.Panel);
                        break;
                    case GlobalErrorOwner.Analytic:
                        bus.Analytic = update(bus.Analytic);
                        break;
                    case GlobalErrorOwner.AnalogTransmitter:
                        bus.AnalogTransmitter = update(bus.AnalogTransmitter);
                        break;
                }
            }
        }

        /// <summary>
        /// Sets (value true) or clears the bits of mask in the owner's register.
        /// </summary>
        public static void SetBits(this GlobalErrorsBus bus, GlobalErrorOwner owner, uint mask, bool value)
        {
            bus.Update(owner, current => value ? current | mask : current & ~mask);
        }
    }
}
