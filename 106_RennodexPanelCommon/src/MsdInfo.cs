using System;

namespace Rennodex.Panel.Common
{
    /// <summary>
    /// Settings of an MSD tune, as the panel shows them.
    /// </summary>
    [Serializable]
    public class TuneDummy
    {
        public double DetectorGain { get; set; }

        public double EmissionCurrent { get; set; }
    }

    /// <summary>
    /// Configuration of an MSD: its type and fitted modules.
    /// </summary>
    [Serializable]
    public class MsdConfigInfo
    {
        public string SerialNumber { get; set; }

        public MSDType MsdType { get; set; }

        public double ScanDelay { get; set; }

        public bool IsDirectInput { get; set; }

        public bool IsChemicalIonizationModule { get; set; }

        public bool IsVaccumInterLockPresent { get; set; }

        public int DirectInputType { get; set; }
    }
}
