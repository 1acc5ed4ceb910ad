namespace Rennodex.Analytic31.Combine.Base
{
    /// <summary>
    /// One row of an uncertainty table of a standard: for a component in the range Min..Max the
    /// uncertainty is Uk * concentration + Ub.
    /// </summary>
    public class UncertaintyData
    {
        public string Name { get; set; }
        public double Min { get; set; }
        public double Max { get; set; }
        public double Uk { get; set; }
        public double Ub { get; set; }
    }

}
