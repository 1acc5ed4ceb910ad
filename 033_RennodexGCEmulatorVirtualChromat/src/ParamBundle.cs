/*
 * Pairs a panel Param with the name of one of its properties; both are set only by the constructor
 * and are read-only from outside.
 */
namespace Rennodex.GCEmulator.VirtualChromatograph
{
    class ParamBundle
    {

        public ParamBundle(Rennodex.Panel.Common.Param param,
                            string property)
        {
            Param = param;
            Property = property;

        }

        public Rennodex.Panel.Common.Param Param { get; private set; }

        public string Property { get; private set; }
        
    }
}
