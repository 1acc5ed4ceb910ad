/*
 * Reuses all of Device and overrides only Id and Name, supplying the isocratic identifier and
 * resource name.
 */
using Rennodex.VirtualChromatograph.CALNOREN.Properties;

namespace Rennodex.VirtualChromatograph.CALNOREN.Pumps9010
{
    class IsocraticDevice : Device
    {
        public const string ID = "CALNORENPump_Isocratic";

        public override string Id
        {
            get { return ID; }
        }

        public override string Name
        {
            get { return Resources.IsocraticPump_Device_Name; }
        }
    }
}
