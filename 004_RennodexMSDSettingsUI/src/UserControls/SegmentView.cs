/*
 * Wraps one ChinaSegment for display, holding a back-reference to its owning ChinaView and a
 * position Number that ChinaView resets after inserts. Setting Number raises PropertyChanged under
 * the name in NumberStr, and ToString returns the segment's Name.
 */
using System.ComponentModel;

namespace Rennodex.MSD.Settings.UI.UserControls
{
    public class SegmentView : INotifyPropertyChanged
    {
        public const string NumberStr = "Number";
        private int _number;

        public SegmentView(ChinaSegment segment, ChinaView chinaView)
        {
            Segment = segment;
            ChinaView = chinaView;
        }

        public ChinaSegment Segment { get; private set; }

        public ChinaView ChinaView { get; private set; }

        public int Number
        {
            get { return _number; }
            set
            {
                _number = value;
                OnPropertyChanegd(NumberStr);
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanegd(string propertyName)
        {
            if ((PropertyChanged != null)) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public override string ToString()
        {
            return string.Format("{0}", Segment.Name);
        }
    }
}
