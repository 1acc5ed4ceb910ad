/*
 * Turns a ChinaMethod into a grouped, sorted list of ScanView rows for display. Each segment's
 * scans become rows sharing one SegmentView, and segments that are not IsTik also get a fake
 * placeholder row. AddNewSegment inserts a segment into the method and the view together, then
 * renumbers every row's segment.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using Rennodex.MSD.Settings.UI.Classes;

namespace Rennodex.MSD.Settings.UI.UserControls
{
    public class ChinaView : INotifyPropertyChanged
    {
        private ListCollectionView _items;
        private readonly ChinaMethod _chinaMethod;

        public ChinaView(ChinaMethod chinaMethod)
        {
            _chinaMethod = chinaMethod;
            InitScans();
        }

        /// <summary>
        /// Walks the segments in order, numbering them from 0. E.g. segment A with two scans (not
        /// IsTik) and segment B with no scans (IsTik) give rows A1, A2 and A-fake. B contributes no
        /// row, so it has no group.
        /// </summary>
        private void InitScans()
        {
            List<ScanView> scansList = new List<ScanView>();

            var segments = _chinaMethod.Segments;
            int segmentNumber = 0;
            foreach (ChinaSegment segment in segments)
            {
                var sv = new SegmentView(segment, this) { Number = segmentNumber++ };
                scansList.AddRange(segment.Scans.Select(s => new ScanView().Setup(s, sv, this)));
                if (!segment.IsTik) scansList.Add(GetFakeScan(sv));
            }

            ListCollectionView items = new ListCollectionView(scansList);

            // Rows are grouped by their SegmentView object and ordered by ChinaSort.
            items.GroupDescriptions.Add(new PropertyGroupDescription("SegmentView"));
            items.CustomSort = new ChinaSort();

            Items = items;
        }

        /// <summary>
        /// Placeholder row backed by an empty Scan and flagged IsFake.
        /// </summary>
        private ScanView GetFakeScan(SegmentView segmentView)
        {
            return new ScanView
                       {
                           IsFake = true
                       }.Setup(new Scan(), segmentView, this);
        }

        public ListCollectionView Items
        {
            get { return _items; }
            private set
            {
                _items = value;
                OnPropertyChanged("Items");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if ((PropertyChanged != null)) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public void AddNewScan(ScanView scanView)
        {
        
        }

        /// <summary>
        /// Ends any pending edit before adding. After a non-IsTik segment the new segment goes
        /// directly behind it; from an IsTik one it is appended. E.g. with S0, S1 and S2 and a
        /// click on non-IsTik S1, it lands at index 2 and is named "3", the count before insertion.
        /// </summary>
        public void AddNewSegment(SegmentView segmentView)
        {
            var items = Items;
            items.CommitEdit();

            int index = _chinaMethod.Segments.Count;
            if (!segmentView.Segment.IsTik) index = _chinaMethod.Segments.IndexOf(segmentView.Segment) + 1;
            var newSegment = new ChinaSegment {IsEnabled = true, Name = _chinaMethod.Segments.Count.ToString()};
            _chinaMethod.Segments.Insert(index, newSegment);
                
            var newScan = GetFakeScan(new SegmentView(newSegment, segmentView.ChinaView));
            items.AddNewItem(newScan);
            items.CommitNew();
            
            // Resets each row's segment number to its segment's index in the method. The refresh
            // that follows for non-IsTik inserts re-sorts and regroups the rows.
            foreach (object item in Items)
            {
                ScanView view = item as ScanView;
                if (ReferenceEquals(view, null))
                {
                    continue;
                }
                view.SegmentView.Number = _chinaMethod.Segments.IndexOf(view.SegmentView.Segment);
            }
            if (!segmentView.Segment.IsTik)
                items.Refresh();
        }
    }
}
