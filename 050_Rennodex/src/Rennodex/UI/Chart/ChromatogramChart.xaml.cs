using System.Collections;
using System.Collections.Generic;
using System.Windows.Controls;
using Rennodex.Chromatogram.Model;

#if !WP
using System.Windows;
using System.Windows.Media;
using Rennodex.UI.Chart.Commands;

namespace Rennodex.UI.Chart
{
    public partial class ChromatogramChart
    {
        public ChromatogramChart()
        {
            ChannelColors = new[] { Colors.Black, Colors.Red, Colors.Blue, Colors.Green, 
                 Colors.Orange, Colors.Lime, Colors.Fuchsia};     
           
            InitializeComponent();   
        }

        public ChromatogramPlot Plot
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

        public ChannelSelector ChannelSelector
        {
            get { return _channelSelector; }
        }

        public Color[] ChannelColors { get; set; }

        /// <summary>
        /// Each time DataContext is changed we update Plot.Channels with list of wrappers
        /// for channels of data context.
        /// </summary>        
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == null)
            {
                Plot.Channels.Clear();
                return;
            }
            IEnumerable<Channel> channels = e.NewValue as IEnumerable<Channel>;

            Chromatogram.Model.Chromatogram chromatogram = e.NewValue as Chromatogram.Model.Chromatogram;
            if (chromatogram != null)
            {
                channels = chromatogram.Channels;
            }

            Channel channel = e.NewValue as Channel;
            if (channel != null)
            {
                channels = new Channel[] { channel };
            }

            if (channels == null)
            {
                return;
            }

            Color[] colors = (ChannelColors != null) && (ChannelColors.Length > 0) ? ChannelColors : 
                 new [] {Colors.Black};            
            Plot.Channels.Clear();
            int index = 0;
            foreach (Channel item in channels)
            {             
                Plot.Channels.Add(new ChannelWrapper(item) { Color = colors[index++ % colors.Length] });
            }

            if (index > 0)
            {
                Plot.Channels.Active = Plot.Channels[0];
            }

            Plot.ViewAll();
        }
    }
}
#endif
