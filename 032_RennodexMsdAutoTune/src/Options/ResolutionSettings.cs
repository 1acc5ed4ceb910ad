/*
 * Holds the resolution tuning options as a plain object for XmlSerializer, writing each property
 * as an attribute of a Resolution element.
 */
using System.Xml.Serialization;

namespace Rennodex.Msd.AutoTune.Options
{
    [XmlType("Resolution")]
    public class ResolutionSettings
    {
        #region Properties

        [XmlAttribute]
        public int Mass1 { get; set; }

        [XmlAttribute]
        public int Mass2 { get; set; }

        [XmlAttribute]
        public double Width { get; set; }

        [XmlAttribute]
        public bool IsWidth10 { get; set; }

        [XmlAttribute]
        public double IonOffsetMin { get; set; }

        [XmlAttribute]
        public double IonOffsetMax { get; set; }

        [XmlAttribute]
        public bool IsHighFlow { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// XmlSerializer builds the object through this constructor before it assigns the
        /// attributes it finds, so any attribute absent from the XML keeps these defaults.
        /// </summary>
        public ResolutionSettings()
        {
            Mass1 = 100;
            Mass2 = 502;
            Width = 0.95;
            IsWidth10 = true;
            IonOffsetMin = -5;
            IonOffsetMax = -5;
            IsHighFlow = true;
        }

        #endregion
    }
}
