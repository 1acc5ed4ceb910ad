/*
 * Contract for a chart control that draws chromatogram channels, combining marker, redraw and view
 * roles, and exposing the data bounds, the active and visible channels, and bitmap rendering.
 */
using System.Collections.Generic;
using System.Drawing;

using Rennodex.Chromatogram.Model;

namespace Rennodex.Analytic31.CommonClasses
{
    public interface IAnalytic31GraphControl : IMarker, IMarkerBase, IAnalyticRecordRedrawControl, IAnalytic31ViewControl
    {
        bool MSDMode { get; set; }

        void SetMain(bool value);

        double MaxX { get; }
        double MaxY { get; }

        double MinX { get; }
        double MinY { get; }

        void SetNoiseSubstractionMode(bool flg);

        Channel ActiveChannel { get; set; }
        IEnumerable<Channel> VisibleChannels { get; }

        /// <summary>
        /// Produces a bitmap image of the passed chromatogram.
        /// </summary>
        Bitmap RenderAsBitmap(Rennodex.Chromatogram.Model.Chromatogram chromatogram);

        bool IsSpectrMarker { get; set; }
    }
}
