/*
 * Describes a mass range with a settable scan length and a read-only scan rate.
 */
namespace Rennodex.MSD.Settings {
    public interface IRangeValue {
        double MinMass { get; set; }
        double MaxMass { get; set; }
        double ScanLength { get; set; }
        double ScanRate { get; }
    }
}
