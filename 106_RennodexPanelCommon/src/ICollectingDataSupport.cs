/*
 * Stops data collection for a start channel, and reports the channel number when collection
 * starts.
 */
using System;

namespace Rennodex.Panel.Common
{
    public interface ICollectingDataSupport
    {
        event Action<ICollectingDataSupport, int /* start channel number*/> CollectingDataStarted;
        void StopCollecting(int startChannel);
    }
}
