/*
 * Holds the settings for an ion-ratio check: a scan-rate value and a list of mass intervals, each
 * with a start mass, a centre mass and an expected percent. IonRatioTune turns each interval into
 * a narrow scan window around its centre mass. The Intervals setter never stores null, so the
 * constructors and any deserialized instance always have a list to add to.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Rennodex.Msd.AutoTune.Tunes
{
    [XmlType("IonRatio")]
    public class IonRatioSettings
    {
        /// <summary>
        /// Half-width of each scan window. For example, an interval centred at 69 is scanned from
        /// 66.5 to 71.5, a window 5 mass units wide.
        /// </summary>
        public const double MassDelta = 2.5;
        private List<IonRatioInterval> _intervals;

        [XmlAttribute]
        public double ScanRate { get; set; }
        public List<IonRatioInterval> Intervals
        {
            get =>
                _intervals;
            set =>
                _intervals = value ?? new List<IonRatioInterval>();
        }

        public IonRatioSettings(bool addIntervals)
        {
            // Going through the setter installs an empty list. The Adds below call _intervals
            // directly, so without this line they would find a null field.
            Intervals = null;
            if (addIntervals)
            {
                // With addIntervals set there are six default intervals, centred at 50, 69, 131,
                // 219, 414 and 502.
                _intervals.Add(new IonRatioInterval
                {
                    StartMass = 25,
                    Mass = 50,
                    Percent = 1.1
                });
                _intervals.Add(new IonRatioInterval
                {
                    StartMass = 52,
                    Mass = 69,
                    Percent = 100
                });
                _intervals.Add(new IonRatioInterval
                {
                    StartMass = 79,
                    Mass = 131,
                    Percent = 90
                });
                _intervals.Add(new IonRatioInterval
                {
                    StartMass = 133,
                    Mass = 219,
                    Percent = 70
                });
                _intervals.Add(new IonRatioInterval
                {
                    StartMass = 221,
                    Mass = 414,
                    Percent = 2.0
                });
                _intervals.Add(new IonRatioInterval
                {
                    StartMass = 416,
                    Mass = 502,
                    Percent = 1.3
                });
            }
            ScanRate = 50;
        }

        /// <summary>
        /// Starts with an empty interval list and a ScanRate of 50.
        /// </summary>
        public IonRatioSettings() : this(false)
        {
        }
    }
}
