namespace Rennodex.Panel.PM2.Helpers
{
    internal static class DateHelper
    {
        /// <summary>
        /// Date and time as the device keeps them (as in the protection packet: day, month, year
        /// from 2000), then hours, minutes, seconds.
        /// </summary>
        public static byte[] GetDateBytes(this DateTime time)
        {
            return new[]
            {
                (byte)time.Day, (byte)time.Month, (byte)(time.Year - 2000),
                (byte)time.Hour, (byte)time.Minute, (byte)time.Second
            };
        }
    }
}
