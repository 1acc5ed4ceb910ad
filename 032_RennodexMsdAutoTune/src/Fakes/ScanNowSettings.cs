namespace Rennodex.Msd.AutoTune.Fakes
{
    /// <summary>
    /// What "Scan now" scans: mass ranges (minimum, maximum) at a rate, shown raw or with centroids and labels.
    /// </summary>
    public class ScanNowSettings
    {
        public double ScanRate { get; set; } = 1000;
        public double[][] Masses { get; set; } = { new double[] { 50, 550 } };
        public bool Centroids { get; set; }
        public bool Labels { get; set; }
        public bool Raw { get; set; }
    }
}
