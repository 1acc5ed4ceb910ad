/*
 * Orders ScanView objects by the Number of their SegmentView; both arguments are cast to ScanView,
 * so any other type fails.
 */
using System.Collections;

namespace Rennodex.MSD.Settings.UI.UserControls
{
    public class ChinaSort : IComparer
    {
        public int Compare(object x, object y)
        {
            var xf = (ScanView)x;
            var yf = (ScanView)y;

            return xf.SegmentView.Number.CompareTo(yf.SegmentView.Number);
        }
    }
}
