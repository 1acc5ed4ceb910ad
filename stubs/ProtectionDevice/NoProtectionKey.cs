// Stands for the hardware protection key the natural-gas host hands its calculations
// (CalculationSetupData.ProtectionDevice). No key is attached here, so it reports none and the
// calculations take their no-key path.
using Rennodex.NaturalGas.Calculations;

namespace Rennodex.Stubs.ProtectionDevice
{
    public sealed class NoProtectionKey : IProtectionDevice
    {
        public bool IsActive()
        {
            return false;
        }
    }
}
