using System.Globalization;

namespace Rennodex.Reference.Helpers
{
    public static class StringExtension
    {
        /// <summary>
        /// Reads a number written with a point or a comma; defaultValue when the text is no number.
        /// </summary>
        public static double ToDoubleSafe(this string value, double defaultValue)
        {
            if (string.IsNullOrWhiteSpace(value)) return defaultValue;
            double result;
            var text = value.Trim().Replace(',', '.');
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }
    }
}
