/*
 * Holds the switches that choose which peak values go into a caption and turns a peak into caption
 * text through BuildPeakCaption. Each switch raises a change notification with its property's name
 * whenever it is set. By default the number, top time and component name are shown, and the
 * orientation is vertical. BuildPeakCaption reads only the current flags and the peak, so it can
 * be called at any time after the flags are set.
 */
using Rennodex.Chromatogram.Model;

namespace Rennodex.Analytic31.CommonClasses
{
    public class PeakCaption : BasePropertyChanged
    {
        public const string ShowTriangleCaptionStr = "ShowTriangleCaption";
        /// <summary>
        /// NUL character appended after every caption part as the separator.
        /// </summary>
        public const string Delimiter = "\0";
        private bool _showCalculationIndex = false;
        private bool _showConcentration;
        private bool _showArea;
        private bool _showHeight;
        private bool _showGroup;
        private bool _showTriangleCaption;

        public bool ShowNumber
        {
            get { return _showNumber; }
            set
            {
                _showNumber = value;
                OnPropertyChanged("ShowNumber");
            }
        }

        public bool ShowPeakTopTime
        {
            get { return _showPeakTopTime; }
            set
            {
                _showPeakTopTime = value;
                OnPropertyChanged("ShowPeakTopTime");
            }
        }

        public bool ShowCalculationIndex
        {
            get { return _showCalculationIndex; }
            set
            {
                _showCalculationIndex = value;
                OnPropertyChanged("ShowCalculationIndex");
            }
        }

        public bool ShowComponentName
        {
            get { return _showComponentName; }
            set
            {
                _showComponentName = value;
                OnPropertyChanged("ShowComponentName");
            }
        }

        public bool ShowConcentration
        {
            get { return _showConcentration; }
            set
            {
                _showConcentration = value;
                OnPropertyChanged("ShowConcentration");
            }
        }

        public bool ShowArea
        {
            get { return _showArea; }
            set
            {
                _showArea = value;
                OnPropertyChanged("ShowArea");
            }
        }

        public bool ShowHeight
        {
            get { return _showHeight; }
            set
            {
                _showHeight = value;
                OnPropertyChanged("ShowHeight");
            }
        }

        public bool ShowGroup
        {
            get { return _showGroup; }
            set
            {
                _showGroup = value;
                OnPropertyChanged("ShowGroup");
            }
        }

        public bool ShowTriangleCaption
        {
            get { return _showTriangleCaption; }
            set
            {
                _showTriangleCaption = value;
                OnPropertyChanged(ShowTriangleCaptionStr);
            }
        }

        private bool _showNumber = true;
        private bool _showPeakTopTime = true;
        private System.Windows.Controls.Orientation _orientation = System.Windows.Controls.Orientation.Vertical;
        private bool _showComponentName = true;

        public System.Windows.Controls.Orientation Orientation
        {
            get { return _orientation; }
            set
            {
                _orientation = value;
                OnPropertyChanged("Orientation");
            }
        }

        /// <summary>
        /// Appends the enabled parts in a fixed order: number, top time, calculation index, name,
        /// concentration, area, height. Numbers use three decimals in invariant culture, so the
        /// decimal mark is always a dot. With the default flags, number 3, top time 1.23456 and
        /// name X give "3\01.235\0X\0".
        /// </summary>
        public string BuildPeakCaption(Rennodex.Chromatogram.Model.Peak peak, int number)
        {
            var sb = new System.Text.StringBuilder();

            if (_showNumber)
                sb.Append(
                    string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}{1}", number, Delimiter));

            // The top time is left out when the peak has no Points.
            if (_showPeakTopTime && !ReferenceEquals(peak.Points, null))
                sb.Append(
                    string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F3}{1}", peak.Points.Top.Time,
                                  Delimiter));

            if (_showCalculationIndex)
                sb.Append(
                    string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F3}{1}",
                                  peak.Calculation.Index, Delimiter));

            if (_showComponentName)
                sb.Append(
                    string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}{1}", peak.Name, Delimiter));

            // AppendLine adds a line break after the concentration's delimiter, so area and
            // height, when shown, start on the next line.
            if (_showConcentration)
                sb.AppendLine(
                    string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F3}{1}",
                                  peak.Calculation.Concentration.Value, Delimiter));

            if (_showArea)
                sb.Append(
                    string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F3}{1}",
                                  peak.Calculation.Area, Delimiter));

            if (_showHeight)
                sb.Append(
                    string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F3}{1}",
                                  peak.Calculation.Height, Delimiter));

            // TrimEnd removes trailing spaces only, so the final delimiter and any line break left
            // by the concentration part stay in the result.
            return sb.ToString().TrimEnd(new char[] { ' ' });
        }
    }
}
