/*
 * Lists four diagnostic outcomes, 0 to 3; the later names are aliases, so Complete, Enabled and
 * WorkingCorrectly all equal Passed.
 */
namespace Rennodex.Panel.HPLC.Calnoren.Common {
    public enum DiagResult {
        NotIncluded = 0,
        InQueue = 1,
        Passed = 2,
        NotPassed = 3,

        // Other names the devices use.
        NotChecking = NotIncluded,
        Checking = InQueue,
        WorkingCorrectly = Passed,
        Complete = Passed,
        Enabled = Passed,
        Failed = NotPassed,
        Error = NotPassed,
        Disabled = NotPassed
    }
}
