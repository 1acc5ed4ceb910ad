/*
 * Sandwich-with-solvent sampling step that sets Speed to the module-wide default after base
 * construction.
 */
using Rennodex.Periphery.ASCommon;
using Rennodex.PeripheryPlugin.Common;

namespace Rennodex.Periphery.AS3DU2
{
    public class AS3DU2SamplingSandwichWithSolvent : SamplingSandwichWithSolvent
    {
        public AS3DU2SamplingSandwichWithSolvent()
        {
            Speed = DefValues.DefSpeed;
        }
    }
}
