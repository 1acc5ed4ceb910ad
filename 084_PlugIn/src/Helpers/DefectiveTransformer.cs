namespace PlugIn.Helpers
{
    /// <summary>
    /// Equipment of a place with its last analysis and whether that analysis is out of norm.
    /// </summary>
    public class DefectiveTransformer : Transformer
    {
        public Analyse LastAnalyse { get; set; }
        public bool IsDefective { get; set; }
        /// <summary>
        /// Sum of CH4, C2H2, C2H4 and C2H6 of the last analysis.
        /// </summary>
        public double ECxHy { get; set; }
    }
}
