/*
 * Injection step that sets Speed to the module-wide default once the base constructor has run.
 */
using Rennodex.Periphery.AS3D;
using Rennodex.PeripheryPlugin.Common;

namespace Rennodex.Periphery.AS3DU2
{
    public class AS3DU2Injection : AS3DInjection
    {
        public AS3DU2Injection()
        {
            Speed = DefValues.DefSpeed;
        }
    }
}
