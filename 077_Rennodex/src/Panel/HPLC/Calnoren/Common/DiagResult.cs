namespace Rennodex.Panel.HPLC.Calnoren.Common {
    /// <summary>
    /// Outcome of one diagnostic item, from not run through queued to pass or fail.
    /// </summary>
    public enum DiagResult {
        NotIncluded = 0,
        InQueue = 1,
        Passed = 2,
        NotPassed = 3
    }
}
