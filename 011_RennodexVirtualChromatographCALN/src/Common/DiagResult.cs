/*
 * Diagnostic results. The aliases share the four base values, so, for example, Good equals Passed,
 * and a raw number maps onto a base value.
 */
namespace Rennodex.VirtualChromatograph.CALNOREN.Common
{
    enum DiagResult
    {
        NotIncluded,
        InQueue,
        Passed,
        NotPassed,

        // Other names the devices use.
        None = NotIncluded,
        Empty = NotIncluded,
        InProgress = InQueue,
        Doing = InQueue,
        Pass = Passed,
        Good = Passed,
        Done = Passed,
        Fail = NotPassed,
        Error = NotPassed,
    }
}
