using System.Windows.Controls;
using Rennodex.Chromatogram.Model;

#if !WP
using System.Windows;
using Rennodex.UI.Chart.Commands;
using Rennodex.UI.Chart.Helpers;

namespace Rennodex.UI.Chart
{
    public partial class CalibrationChart
    {
        public CalibrationChart()
        {
            InitializeComponent();
        }

        public CalibrationPlot Plot
        {
            get { return _plot; }
        }

        public Axis AxisX
        {
            get { return _axisX; }
        }

        public Axis AxisY
        {
            get { return _axisY; }
        }

        /// <summary>
        /// Each time when DataContext is updated with a Peak, we update Plot.Peak with
        /// a wrapper which represents current peak.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == null)
            {
                Plot.Peak = null;
                return;
            }

            var peak = e.NewValue as Peak;

            if (peak != null)
            {
                Plot.Peak = new PeakWrapper(peak, peak.FindOwner<ChromatogramPackage>(), null);
            }
        }
    }
}
#endif
