using System;
using System.Text;

namespace Rennodex.Msd.Communication.Helpers
{
    /// <summary>
    /// A byte array read as a bit map, bit 0 being the low bit of byte 0.
    /// </summary>
    public static class BitsExtension
    {
        public static int GetBitCount(this byte[] bytes)
        {
            return bytes.Length * 8;
        }

        public static bool GetBitItem(this byte[] bytes, int index)
        {
            return (bytes[index / 8] & (1 << (index % 8))) != 0;
        }

        public static void SetBitItem(this byte[] bytes, int index, bool value)
        {
            if (value)
            {
                bytes[index / 8] |= (byte)(1 << (index % 8));
            }
            else
            {
                bytes[index / 8] &= (byte)~(1 << (index % 8));
            }
        }
    }

    public static class IntConverter
    {
        /// <summary>
        /// Rounded and held within the UInt32 range (TimeSpan.MaxValue minutes give UInt32.MaxValue).
        /// </summary>
        public static uint ToUInt32(double value)
        {
            if (double.IsNaN(value) || value <= 0)
            {
                return 0;
            }
            return value >= uint.MaxValue ? uint.MaxValue : (uint)Math.Round(value);
        }
    }

    public static class TimeSpanExtension
    {
        private const double DaysPerMonth = 365.25 / 12;

        public static TimeSpan FromMonths(int months)
        {
            return TimeSpan.FromDays(months * DaysPerMonth);
        }

        public static double TotalMonths(this TimeSpan value)
        {
            return value.TotalDays / DaysPerMonth;
        }
    }

    public static class Globals
    {
        /// <summary>
        /// Text of the detector's frames and pump pass-through.
        /// </summary>
        public static Encoding Encoding
        {
            get { return Encoding.ASCII; }
        }
    }

    /// <summary>
    /// Time stamps in names; as a comparer, orders names by the stamp at their end (names without one first, by
    /// name).
    /// </summary>
    public class Timestamp : System.Collections.Generic.IComparer<string>
    {
        private const string Format = "yyyy-MM-dd HH-mm-ss";

        private static DateTime Parse(string name)
        {
            DateTime time;
            if (name != null && name.Length >= Format.Length &&
                DateTime.TryParseExact(name.Substring(name.Length - Format.Length), Format, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out time))
            {
                return time;
            }
            return DateTime.MinValue;
        }

        public int Compare(string x, string y)
        {
            var result = Parse(x).CompareTo(Parse(y));
            return result != 0 ? result : string.CompareOrdinal(x, y);
        }

        /// <summary>
        /// A time as a name part that sorts by time: 2024-05-31 13-45-00.
        /// </summary>
        public static string Create(DateTime time)
        {
            return time.ToString(Format, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public static class CommandLineParser
    {
        /// <summary>
        /// True when the program was started with the key (given as key, /key or -key, or key=value).
        /// </summary>
        public static bool HasKey(string key)
        {
            foreach (var arg in Environment.GetCommandLineArgs())
            {
                var name = arg.TrimStart('/', '-').Split('=')[0];
                if (string.Equals(name, key, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }
}

namespace Rennodex.Msd.Communication.Helpers
{
    /// <summary>
    /// The MSD classes' name for the panel's observable base (106).
    /// </summary>
    [System.Serializable]
    public abstract class NotifyPropertyChanged : Rennodex.Panel.Common.Helpers.NotifyPropertyChanged
    {
    }
}
