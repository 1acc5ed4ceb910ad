/*
 * Settings for the mass tune: the two reference masses to calibrate against, the tolerance for
 * accepting them, an iteration limit and a flow flag.
 */
using System.Xml.Serialization;

namespace Rennodex.Msd.AutoTune.Tunes
{
    [XmlType("Mass")]
    public class MassSettings
    {
        [XmlAttribute]
        public double Mass1 { get; set; }
        [XmlAttribute]
        public double Mass2 { get; set; }
        [XmlAttribute]
        public double MassDelta { get; set; }
        [XmlAttribute]
        public int MaxIterations { get; set; }
        [XmlAttribute]
        public bool IsHighFlow { get; set; }

        public MassSettings()
        {
            Mass1 = FavoriteMass.M69;
            Mass2 = FavoriteMass.M502;
            // A measured mass counts as on target when it lies within 0.1 of its reference mass.
            MassDelta = 0.1;
            MaxIterations = 5;
            IsHighFlow = true;
        }
    }
}
