/*
 * Configures a lens sweep. It sets which lens parameter is stepped, from MinVoltage to MaxVoltage
 * by StepVoltage, and which masses are scanned at each step. Init appends masses and sets the scan
 * rate, the filter and the type-specific range. The typed constructor runs Init twice: first
 * through the parameterless constructor for Lens2Voltage with no masses, then for the requested
 * type with 69, 219 and 502. The second call overwrites the range and Type.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Rennodex.Msd.AutoTune.Tunes
{
    [XmlType("Sum")]
    public class LensSettings
    {
        /// <summary>
        /// Half-width of the window scanned around each mass by LensTune.GetMethodScan.
        /// </summary>
        public const double MassDelta = 2.5;
        private List<int> _masses;

        [XmlAttribute]
        public LensSettingsType Type { get; set; }
        [XmlAttribute]
        public List<int> Masses
        {
            get =>
                _masses;
            set =>
                _masses = value ?? new List<int>();
        }
        [XmlAttribute]
        public double ScanRate { get; set; }
        [XmlAttribute]
        public double MinVoltage { get; set; }
        [XmlAttribute]
        public double MaxVoltage { get; set; }
        [XmlAttribute]
        public double StepVoltage { get; set; }
        [XmlAttribute]
        public int Filter { get; set; }

        /// <summary>
        /// Maps a step index, which may be fractional, back to a voltage. For example, Lens2Voltage
        /// at index 25.5 gives -15 + 0.1 × 25.5 = -12.45.
        /// </summary>
        public double Index2Voltage(double index) =>
            MinVoltage + StepVoltage * index;

        /// <summary>
        /// Masses are appended to whatever the list already holds, so repeated calls accumulate
        /// masses.
        /// </summary>
        private void Init(LensSettingsType type, params int[] masses)
        {
            foreach (var mass in masses)
            {
                Masses.Add(mass);
            }
            ScanRate = 150;
            Filter = 2;

            // Assigns Type and then picks the range. A type with no case keeps whatever range was
            // set before.
            switch (Type = type)
            {
                case LensSettingsType.ElectronsEnergy:
                    MinVoltage = 50;
                    MaxVoltage = 120;
                    StepVoltage = 1;
                    break;

                // For example, the -100 to 0 range in steps of 2 gives 51 steps, so 51 heights per
                // mass.
                case LensSettingsType.ElectronLensVoltage:
                    MinVoltage = -100;
                    MaxVoltage = 0;
                    StepVoltage = 2;
                    break;

                case LensSettingsType.EmissionCurrent:
                    MinVoltage = 5;
                    MaxVoltage = 150;
                    StepVoltage = 5;
                    break;

                case LensSettingsType.Lens1Voltage:
                    MinVoltage = -40;
                    MaxVoltage = -5;
                    StepVoltage = 1;
                    break;

                case LensSettingsType.Lens2Voltage:
                    MinVoltage = -15;
                    MaxVoltage = 0;
                    StepVoltage = 0.1;
                    break;

                case LensSettingsType.Lens3Voltage:
                    MinVoltage = -40;
                    MaxVoltage = -5;
                    StepVoltage = 1;
                    break;

                case LensSettingsType.PrefilterOffset:
                    MinVoltage = -10;
                    MaxVoltage = 0;
                    StepVoltage = 0.2;
                    break;
            }
        }

        public LensSettings()
        {
            Masses = null;
            Init(LensSettingsType.Lens2Voltage);
        }

        /// <summary>
        /// After this constructor, Masses holds exactly 69, 219 and 502, because the earlier Init
        /// added none.
        /// </summary>
        public LensSettings(LensSettingsType type)
            : this()
        {
            Init(type, 69, 219, 502);
        }
    }
}
