namespace Rennodex.Panel.Periphery.Common
{
    /// <summary>
    /// What the chromatogram of a sample is taken for.
    /// </summary>
    public enum SampleInfoChromatogramPurpose
    {
        Analysis,
        Calibration,
        ReferenceMixture,
        Baseline,
        Idle
    }
}
