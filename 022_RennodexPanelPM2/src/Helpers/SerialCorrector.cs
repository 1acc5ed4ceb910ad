namespace Rennodex.Panel.PM2.Helpers
{
    /// <summary>
    /// Texts read from the device's fixed-size fields: NUL padding and surrounding blanks are dropped.
    /// </summary>
    internal static class SerialCorrector
    {
        public static string CorrectSerial(string value)
        {
            return value?.Replace("\0", string.Empty).Trim();
        }
    }
}
