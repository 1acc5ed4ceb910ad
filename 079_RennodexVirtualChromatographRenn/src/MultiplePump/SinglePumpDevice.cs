/*
 * A pump device that adds no behaviour to Pump.Device.
 */
namespace Rennodex.VirtualChromatograph.Rennodex.MultiplePump
{
    class SinglePumpDevice : Pump.Device
    {
        public SinglePumpDevice()
            : base()
        {
            
        }
    }
}
