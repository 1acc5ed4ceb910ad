/*
 * Pairs a fixed name with a color and raises a change notification named by ColorStr on every
 * Color assignment, even when the value is unchanged.
 */
using System.Windows.Media;

namespace Rennodex.Analytic31.CommonClasses
{
    public class GroupColor : BasePropertyChanged
    {
        public const string ColorStr = "Color";
        private Color _color;

        public GroupColor(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public Color Color
        {
            get { return _color; }
            set
            {
                _color = value;
                OnPropertyChanged(ColorStr);
            }
        }
    }
}
