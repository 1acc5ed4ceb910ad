/*
 * Wraps an MrmComponent together with a scan index and exposes its retention time, window width
 * and scans. MrmComponentRange uses it to build retention windows.
 */
using System.Linq;

namespace Rennodex.Panel.MSD.Model.Mode
{
    class MrmComponentEx
    {
        readonly MrmComponent _component;
        readonly bool _isTriple;

        public MrmComponentEx(MrmComponent component, int index, bool isTriple)
        {
            _component = component;
            ScanIndex = index;

            _isTriple = isTriple;
        }

        public int ScanIndex { get; private set; }
        public MrmComponentScan[] Scans
        {
            get
            {
                // Each read builds a new array, so adding to or removing from it does not change
                // the component's own list.
                return _component.Scans.ToArray();
            }
        }

        public double RetentionTime { get { return _component.RetentionTime; } }
        public double WindowWidth { get { return _component.WindowWidth; } }

        public MrmComponent Component { get { return _component; } }
    }
}
