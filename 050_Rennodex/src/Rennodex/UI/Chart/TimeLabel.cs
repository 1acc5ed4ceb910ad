using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

#if !WP
using System.Windows.Controls;

namespace Rennodex.UI.Chart
{
    public class TimeLabel
    {
        public double Time
        {
            get;
            set;
        }

        public string Text
        {
            get;
            set;
        }

        public double Weight
        {
            get;
            set;
        }
    }
}
#endif
