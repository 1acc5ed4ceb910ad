using System;
using System.Globalization;
using System.Threading;
using System.Windows.Media;

namespace Rennodex.Analytic31.CommonClasses
{
    public static partial class Utils
    {
        /// <summary>No-break space.</summary>
        public const char NBSP = '\u00A0';

        /// <summary>Case-insensitive comparison of two texts, ignoring surrounding spaces.</summary>
        public static bool IsSame(string a, string b)
        {
            return string.Equals((a ?? "").Trim(), (b ?? "").Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Reads a number written with a point or a comma; NaN when the text is no number.</summary>
        public static double ToDouble(string value)
        {
            double result;
            return double.TryParse((value ?? "").Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out result)
                ? result : double.NaN;
        }

        /// <summary>The colour as ARGB in one int.</summary>
        public static int ToInt(Color color)
        {
            return (color.A << 24) | (color.R << 16) | (color.G << 8) | color.B;
        }

        public static Color ToColor(int argb)
        {
            return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }

        /// <summary>Runs action once after time milliseconds, on a pool thread, passing state to nothing but the timer.</summary>
        public static void BeginInvoke(Action action, int time, object state)
        {
            Timer timer = null;
            timer = new Timer(_ =>
            {
                timer.Dispose();
                action();
            }, state, time, Timeout.Infinite);
        }
    }
}
