/*
 * Lists the integer masses that the report covers. The setter never stores null.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Rennodex.Msd.AutoTune.Tunes
{
    [XmlType("Report")]
    public class ReportSettings
    {
        public const double MassDelta = 2.5;
        private List<int> _masses;

        [XmlAttribute]
        public List<int> Masses
        {
            get =>
                _masses;
            set =>
                _masses = value ?? new List<int>();
        }

        public ReportSettings()
        {
            Masses = null;
        }

        /// <summary>
        /// The argument is ignored. This constructor just adds the default masses 69, 219 and 502
        /// to the empty list.
        /// </summary>
        public ReportSettings(bool dummy)
            : this()
        {
            Masses.Add(69);
            Masses.Add(219);
            Masses.Add(502);
        }
    }
}
