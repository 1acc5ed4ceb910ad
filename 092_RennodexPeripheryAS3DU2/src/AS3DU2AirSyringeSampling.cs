/*
 * Air syringe sampling step that sets Speed to the module-wide default once the base constructor
 * has run.
 */
using Rennodex.Periphery.ASCommon;
using Rennodex.PeripheryPlugin.Common;

namespace Rennodex.Periphery.AS3DU2
{
    public class AS3DU2AirSyringeSampling : AirSyringeSampling
    {
		public AS3DU2AirSyringeSampling()
        {
            Speed = DefValues.DefSpeed;
        }
	}
}
