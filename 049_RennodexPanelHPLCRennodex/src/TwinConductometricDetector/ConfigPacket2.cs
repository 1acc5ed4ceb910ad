/*
 * Cell-2 configuration: inherits ConfigPacket1 unchanged and sets NumCell, and so SubId, to 2.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Rennodex.Helpers;

namespace Rennodex.Panel.HPLC.Rennodex.TwinConductometricDetector
{
    public class ConfigPacket2 : ConfigPacket1
    {
        public ConfigPacket2()
        {
            NumCell = 2;
        }
    }
}
