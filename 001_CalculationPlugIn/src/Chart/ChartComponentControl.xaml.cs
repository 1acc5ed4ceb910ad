using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.SkiaSharp;

namespace CalculationPlugIn.Chart
{
    /// <summary>
    /// Chart of a gas or ratio over the analyses with its limit line; the plot model is drawn to a
    /// picture that the view shows.
    /// </summary>
    public partial class ChartComponentControl : UserControl
    {
        public ChartComponentControl()
        {
            InitializeComponent();
        }

        public List<DataPoint> Points { get; set; }
        public List<DataPoint> LimitPoints { get; set; }
        public PlotModel OxyPlotModel { get; set; }
        public BitmapImage Picture { get; private set; }

        /// <summary>
        /// Fills the model with the value line, the limit line when given, and the axes, and draws it.
        /// </summary>
        public void SetupPlotModel()
        {
            OxyPlotModel.Axes.Add(new LinearAxis { Position = AxisPosition.Bottom, MajorStep = 1, MinorStep = 1 });
            OxyPlotModel.Axes.Add(new LinearAxis { Position = AxisPosition.Left });
            var values = new LineSeries { MarkerType = MarkerType.Circle, Color = OxyColors.Blue };
            values.Points.AddRange(Points);
            OxyPlotModel.Series.Add(values);
            if (LimitPoints != null && LimitPoints.Count > 0)
            {
                var limits = new LineSeries { Color = OxyColors.Red, LineStyle = LineStyle.Dash };
                limits.Points.AddRange(LimitPoints);
                OxyPlotModel.Series.Add(limits);
            }

            using (var stream = new MemoryStream())
            {
                new PngExporter { Width = 640, Height = 400 }.Export(OxyPlotModel, stream);
                stream.Position = 0;
                Picture = new BitmapImage();
                Picture.BeginInit();
                Picture.CacheOption = BitmapCacheOption.OnLoad;
                Picture.StreamSource = stream;
                Picture.EndInit();
            }
        }
    }
}
