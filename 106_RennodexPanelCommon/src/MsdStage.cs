/*
 * MSD stages in order 0 to 3, with WaitingForMethod first and as the default.
 */
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.Common
{
    public enum MsdStage
    {
        WaitingForMethod,
        PreparingForRun,
        Initialization,
        Ready
    }
}
