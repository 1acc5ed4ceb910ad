using System.Xml.Serialization;

namespace Rennodex.Msd.AutoTune.Tunes
{
    /// <summary>
    /// Settings of the queue steps that the template lists and this library runs no item for: LoadAsQueueItems
    /// drops them, the template keeps them.
    /// </summary>
    [XmlType("Freq")]
    public class FreqSettings
    {
        [XmlAttribute]
        public double Mass { get; set; } = 502;
    }

    [XmlType("Gain")]
    public class GainSettings
    {
        [XmlAttribute]
        public double Mass { get; set; } = 69;
        [XmlAttribute]
        public double Gain { get; set; } = 1e5;
    }

    [XmlType("IonOffset")]
    public class IonOffsetSettings
    {
        [XmlAttribute]
        public double Min { get; set; }
        [XmlAttribute]
        public double Max { get; set; }

        public IonOffsetSettings()
            : this(false)
        {
        }

        /// <summary>
        /// With defaults, the ion offset range -10..0.
        /// </summary>
        public IonOffsetSettings(bool isDefault)
        {
            if (isDefault)
            {
                Min = -10;
                Max = 0;
            }
        }
    }

    [XmlType("Set")]
    public class SetSettings
    {
    }
}
