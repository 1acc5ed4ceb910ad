/*
 * Holds a Scan together with its SegmentView and ChinaView for display. Setup assigns all three
 * and returns the same instance, so creation and setup can be chained. None of the setters raise
 * PropertyChanged.
 */
using System.ComponentModel;
using Rennodex.MSD.Settings;

namespace Rennodex.MSD.Settings.UI.UserControls
{
    public class ScanView : INotifyPropertyChanged
    {
        private int _segmentViewNumber;

        public ScanView Setup(Scan scan, SegmentView segment, ChinaView chinaView)
        {
            Scan = scan;
            SegmentView = segment;
            ChinaView = chinaView;

            return this;
        }

        public bool IsFake { get; set; }

        public SegmentView SegmentView { get; private set; }

        /// <summary>
        /// Stored separately from SegmentView.Number, which is what ChinaSort uses for ordering.
        /// </summary>
        public int SegmentViewNumber
        {
            get { return _segmentViewNumber; }
            set { _segmentViewNumber = value; }
        }

        public ChinaView ChinaView { get; set; }

        public Scan Scan { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public const string SegmentStr = "SegmentView";
        public const string SegmentViewNumberStr = "SegmentViewNumber";
    }
}
