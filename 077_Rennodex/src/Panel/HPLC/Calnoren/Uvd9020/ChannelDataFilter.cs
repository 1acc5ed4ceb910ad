/*
 * UVD 9020 channel data filter: moving average is 0, RC is 1, Bessel is 2.
 */
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.HPLC.Calnoren.Common;
using Rennodex.Panel.HPLC.Calnoren.Uvd9020;

namespace Rennodex.Panel.HPLC.Calnoren.Uvd9020 {
    public enum ChannelDataFilter {
        MovingAverage = 0,
        Rc = 1,
        Bessel = 2
    }
}
