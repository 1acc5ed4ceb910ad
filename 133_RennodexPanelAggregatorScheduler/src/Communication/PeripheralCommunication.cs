/*
 * Holds a peripheral device's channel and master, which only code in this assembly can assign
 * after construction.
 */
using Rennodex.Panel.Peripheral.Common;

namespace Rennodex.Panel.Aggregator.Scheduler.Communication
{
    internal class PeripheralCommunication : IPeripheralCommunication 
    {
        public IPeripheralChannel Channel { get; internal set; }
        public IPeripheralMaster Master { get; internal set; }

        public PeripheralCommunication()
        {
        }
    }
}
