namespace Rennodex.VirtualChromatograph.CALNOREN.Common
{
    enum DiagResult
    {
        NotIncluded,
        InQueue,
        Passed,
        NotPassed,
    }
}
