namespace Rennodex.Analytic31.Combine.Calculations
{
    /// <summary>
    /// The gost 31371 5 composition in custom format.
    /// </summary>
    public enum Gost31371CompositionInCustomFormat
    {
        /// <summary>
        /// Default value of the enum, so an unassigned format field reads as None.
        /// </summary>
        None,
        F3,
        F4,
        F5,
        Gost31371
    }
}
