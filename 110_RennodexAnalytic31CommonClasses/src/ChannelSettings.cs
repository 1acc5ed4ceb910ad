/*
 * Wraps a Channel with a visibility flag and a display color for binding, raising a named change
 * notification only when the stored value differs; each assigned color is first passed through a
 * contrast adjustment.
 */
using System.Windows.Media;
using Rennodex.Chromatogram.Model;

namespace Rennodex.Analytic31.CommonClasses
{
    public class ChannelSettings : BasePropertyChanged
    {
        public const string IsVisibleStr = "IsVisible";
        public const string ColorStr = "Color";

        public ChannelSettings(Channel channel)
        {
            Channel = channel;
        }

        public Channel Channel { get; private set; }

        private bool _isVisible;
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible == value) return;
                _isVisible = value;
                OnPropertyChanged(IsVisibleStr);
            }
        }

        private Color _color;
        public Color Color
        {
            get { return _color; }
            set
            {
                if (_color == value) return;
                // The stored color can differ from the raw value assigned, so assigning that same
                // raw value again fails the equality check and stores and notifies once more.
                _color = GuiUtils.MakeContrastColor( value);
                OnPropertyChanged(ColorStr);
            }
        }
    }
}
