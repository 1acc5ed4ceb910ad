using System.Linq;

namespace Rennodex.Analytic31.CommonClasses
{
    public static partial class Utils
    {
        /// <summary>
        /// Bytes as two-digit hexadecimal numbers separated by spaces, for the exchange logs of the devices.
        /// </summary>
        public static string ToHexShort(this byte[] data)
        {
            return data == null ? string.Empty : string.Join(" ", data.Select(b => b.ToString("X2")));
        }
    }
}
