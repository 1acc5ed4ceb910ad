namespace Rennodex.Analytic31.CommonClasses
{
    /// <summary>How the peaks of a mass spectrum are labelled.</summary>
    public enum SpectrLabels
    {
        Percent
    }

    /// <summary>Intensity axis of a mass spectrum.</summary>
    public enum SpectrAxis
    {
        Units,
        Percent
    }
}
