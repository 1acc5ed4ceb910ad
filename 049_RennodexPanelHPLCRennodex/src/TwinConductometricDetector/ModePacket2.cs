/*
 * Cell-2 mode settings: inherits ModePacket1 unchanged and sets the protected NumCell, and with it
 * SubId, to 2.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Rennodex.Helpers;

namespace Rennodex.Panel.HPLC.Rennodex.TwinConductometricDetector
{
    public class ModePacket2 : ModePacket1
    {
        public ModePacket2()
        {
            NumCell = 2;
        }
    }
}
