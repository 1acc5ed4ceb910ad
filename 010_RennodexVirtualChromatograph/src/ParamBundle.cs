/*
 * Pairs a Param with a ParamType; both are set in the constructor and have private setters.
 */
using Rennodex.Panel.CommonPM3;

namespace Rennodex.VirtualChromatograph
{
    internal class ParamBundle
    {
        public ParamBundle(Param param, ParamType paramType)
        {
            Param = param;
            ParamType = paramType;
        }

        public Param Param { get; private set; }
        public ParamType ParamType { get; private set; }
    }
}
