/*
 * Describes one mass with a settable scan length and window width, and read-only bounds and rate.
 */
namespace Rennodex.MSD.Settings {
    public interface ISingleValue {
        double Mass { get; set; }
        double ScanLength { get; set; }
        double SimWidth { get; set; }
        double MinMass { get; }
        double MaxMass { get; }
        double ScanRate { get; }
    }
}
