/*
 * Plain holder grouping identification data, vacuum hardware and version strings for the vacuum
 * firmware, its loader and the turbomolecular pump.
 */
using Rennodex.Msd.Communication.Frames;

namespace Rennodex.Panel3.Communication
{
    public class MsdChannelVersions
    {
        public IdentifyReadable IdentifyReadable { get; set; }
        public VacuumHardware VacuumHardware { get; set; }
        public string VacuumVersion { get; set; }
        public string VacuumLoaderVersion { get; set; }
        public string TurboMolecularPumpName { get; set; }
        public string TurboMolecularPumpVersion { get; set; }
    }
}
