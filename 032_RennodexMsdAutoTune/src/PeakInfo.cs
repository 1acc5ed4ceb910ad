/*
 * Holds the mass, height and widths at 50% and 10% height of a measured peak, and writes them out
 * as text lines. A peak counts as valid only when its mass is positive, so the default value
 * returned by failed measurements reads as invalid.
 */
using System.Globalization;
using System.Text;

namespace Rennodex.Msd.AutoTune
{
    public struct PeakInfo
    {
        #region Properties

        public readonly double Mass;
        public readonly double Height;
        public readonly double Width50;
        public readonly double Width10;

        public bool IsValid => Mass > 0;

        #endregion

        #region Overrides

        public string ToString(bool isExpert)
        {
            // The current format info is read-only, so it is cloned before the symbols for
            // infinity and NaN are changed to short forms.
            var formatInfo = (NumberFormatInfo) NumberFormatInfo.CurrentInfo.Clone();
            formatInfo.NegativeInfinitySymbol = "-∞";
            formatInfo.PositiveInfinitySymbol = "∞";
            formatInfo.NaNSymbol = "?";

            var sb = new StringBuilder();
            sb.AppendFormat(formatInfo, "m/z = {0:f2}", Mass).AppendLine();
            // g3 shows the height with three significant digits, which suits heights of very
            // different sizes.
            sb.AppendFormat(formatInfo, "h = {0:g3}", Height).AppendLine();
            sb.AppendFormat(formatInfo, "W₅₀ = {0:f2}", Width50).AppendLine();
            // W₁₀ is shown only to expert users, while the other three lines always appear.
            if (isExpert) sb.AppendFormat(formatInfo, "W₁₀ = {0:f2}", Width10).AppendLine();

            return sb.ToString();
        }

        public override string ToString()
        {
            return ToString(true);
        }
        #endregion

        public PeakInfo(double mass, double height, double width50, double width10)
        {
            Mass = mass;
            Height = height;
            Width50 = width50;
            Width10 = width10;
        }
    }
}
