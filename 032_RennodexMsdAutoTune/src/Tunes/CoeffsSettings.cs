/*
 * Serializable settings for the coefficients step, stored as a Coeffs element with Mass and
 * ScanRate attributes. The constructor's defaults, mass 100 and scan rate 0.01, are the values
 * that the queue template receives.
 */
using System.Xml.Serialization;
using Rennodex.Msd.Communication;
using Rennodex.Msd.Communication.Frames;
using Rennodex.Msd.Communication.Scanning;

namespace Rennodex.Msd.AutoTune.Tunes
{
    [XmlType("Coeffs")]
    public class CoeffsSettings
    {
        [XmlAttribute]
        public int Mass { get; set; }
        [XmlAttribute]
        public double ScanRate { get; set; }

        public const double MassDelta = 0.0002;
        public CoeffsSettings()
        {
            Mass = 100;
            ScanRate = 0.01;
        }
    }
}
