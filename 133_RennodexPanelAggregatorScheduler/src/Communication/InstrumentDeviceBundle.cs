/*
 * Pairs an optional peripheral plugin with an optional peripheral device.
 */
using Rennodex.Panel.Peripheral.Common;

namespace Rennodex.Panel.Aggregator.Scheduler.Communication;

class InstrumentDeviceBundle
{
    public IPeripheralPlugin? Plugin { get; set; }

    public IPeripheralDevice? Device { get; set; }
}
