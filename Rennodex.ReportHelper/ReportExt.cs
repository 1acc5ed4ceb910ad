namespace Rennodex.ReportHelper
{
    public static class ReportExt
    {
        /// <summary>
        /// The value as report text in the given .NET numeric format ("F3", "E2", "R"...); the
        /// general format when none is given.
        /// </summary>
        public static string Round(this double value, string format)
        {
            return string.IsNullOrEmpty(format) ? value.ToString() : value.ToString(format);
        }
    }
}
