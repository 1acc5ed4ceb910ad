/*
 * Holds the MSD application settings, stored as XML attributes of a "Msd" element, with defaults
 * set by property initializers; ToString lists the filter and control settings for display.
 */
using Rennodex.Msd.Communication.Helpers;
using Rennodex.Msd.Communication.Scanning;
using System;
using System.Text;
using System.Xml.Serialization;

namespace Rennodex.Msd.Communication
{
    [XmlType("Msd")]
    public class MsdAppConfig : AppConfig
    {
        [XmlAttribute]
        public Spike3DFilterOp Spike3DFilterOp { get; set; } = Spike3DFilterOp.Or;

        [XmlAttribute]
        public int SmoothFilterHalfWidth { get; set; } = 5;

        [XmlAttribute]
        public bool IsMultiplierControl { get; set; } = true;

        [XmlAttribute]
        public bool IsDynodeControl { get; set; } = false;

        /// <summary>
        /// MinValue is the default; this value is not part of ToString.
        /// </summary>
        [XmlAttribute]
        public DateTime PumpGentleRunUp { get; set; } = DateTime.MinValue;

        public MsdAppConfig(string serialId)
            : base("Msd", Analytic3DataPath.Instruments, "MSD", serialId)
        {
        }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create instances.
        /// </summary>
        public MsdAppConfig()
            : base(null)
        {
        }

        public override string ToString()
        {
            StringBuilder result = new StringBuilder();
            result.Append("Spike3DFilterOp        = ").Append(Spike3DFilterOp).AppendLine();
            result.Append("SmoothFilterHalfWidth  = ").Append(SmoothFilterHalfWidth).AppendLine();
            result.Append("IsMultiplierControl    = ").Append(IsMultiplierControl).AppendLine();
            result.Append("IsDynodeControl        = ").Append(IsDynodeControl).AppendLine();
            return result.ToString();
        }
    }
}
