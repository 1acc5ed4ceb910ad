/*
 * Settings for an MRM scan. The cathode flag defaults to true, the scan starts as a new
 * MethodScanUi, and Components starts as an empty array. The nullable numbers stay null until a
 * value is set.
 */
using System;

namespace Rennodex.Panel.MSD.Model.Mode
{
    public class MrmScan
    {
        public bool IsCatodeOn { get; set; } = true;
        public MethodScanUi Scan { get; set; } = new MethodScanUi();
        public double? EmissionCurrent { get; set; }
        public double? DetectorGain { get; set; }
        public bool IsFullIonCurrent { get; set; }
        public double? FullIonCurrentScanBeginTime { get; set; }
        public double? SIMScanDuration { get; set; }

        public MrmComponent[] Components { get; set; } = Array.Empty<MrmComponent>();
    }
}
