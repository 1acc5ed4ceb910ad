/*
 * Adds two flags, IsTik and IsEnabled, to Segment, each notifying through the inherited
 * OnPropertyChanged. ToString shows the segment name.
 */
using System.Xml.Serialization;
using Rennodex.MSD.Settings;

namespace Rennodex.MSD.Settings
{
    public class ChinaSegment : Segment
    {
        private bool _isTik;
        public bool IsTik
        {
            get { return _isTik; }
            set
            {
                _isTik = value;
                OnPropertyChanged("IsTik");
            }
        }
        private bool _isEnabled;
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }
        /// <summary>
        /// Возвращает строку, представляющую текущий объект.
        /// </summary>
        /// <returns>
        /// Строка, представляющая текущий объект.
        /// </returns>
        public override string ToString()
        {
            // A null Name is formatted as an empty string, which leaves only the fixed prefix and
            // a trailing space.
            return string.Format("ChinaSegmant {0}", Name);
        }
    }
}
