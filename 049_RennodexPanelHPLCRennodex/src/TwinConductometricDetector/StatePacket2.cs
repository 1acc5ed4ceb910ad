/*
 * Cell-2 status: StatePacket1's Id and layout, with NumCell, and so SubId, set to 2. It still
 * matches an is StatePacket1 check.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Rennodex.ConductometricDetector;
using Rennodex.Panel.HPLC.Rennodex.Helpers;

namespace Rennodex.Panel.HPLC.Rennodex.TwinConductometricDetector
{
    public class StatePacket2 : StatePacket1
    {
        public StatePacket2() : base()
        {
            NumCell = 2;
        }
    }
}
