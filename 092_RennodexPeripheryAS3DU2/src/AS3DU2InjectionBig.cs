/*
 * Step derived from AS3DInjectionBig that starts with Speed at the module-wide default.
 */
using Rennodex.Periphery.AS3D;
using Rennodex.PeripheryPlugin.Common;

namespace Rennodex.Periphery.AS3DU2
{
    public class AS3DU2InjectionBig : AS3DInjectionBig
    {
        public AS3DU2InjectionBig()
        {
            Speed = DefValues.DefSpeed;
        }
    }
}
