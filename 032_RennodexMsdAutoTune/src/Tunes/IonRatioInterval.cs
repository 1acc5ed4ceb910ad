using System.Xml.Serialization;

namespace Rennodex.Msd.AutoTune.Tunes
{
    /// <summary>
    /// The mass scanned for one correction step, the mass the step starts at and the intensity expected there
    /// (percent).
    /// </summary>
    [XmlType("Interval")]
    public class IonRatioInterval
    {
        [XmlAttribute]
        public double StartMass { get; set; }
        [XmlAttribute]
        public double Mass { get; set; }
        [XmlAttribute]
        public double Percent { get; set; }
    }
}
