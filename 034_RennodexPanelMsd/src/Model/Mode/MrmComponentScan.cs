
/*
 * Data holder for one component scan: Q1 and Q2 mass ranges, which start as new Range objects, an
 * optional collision energy and per-quadrupole resolutions.
 */
namespace Rennodex.Panel.MSD.Model.Mode
{
    public class MrmComponentScan
    {
        public string Id { get; set; }
        public Range MassQ1 { get; set; } = new Range();
        public Range MassQ2 { get; set; } = new Range();
        public double? CollisionEnergy { get; set; }
        public MethodScanResolution ResolutionQ1 { get; set; }
        public MethodScanResolution ResolutionQ2 { get; set; }
    }
}
