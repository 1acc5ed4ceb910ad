/*
 * Converts between a bool array and one byte, with array index i matching bit i. ToByte packs the
 * flags and ToBoolArray unpacks them.
 */
namespace Rennodex.Panel.MelsaNia.Helpers
{
    /// <summary>
    /// Eight flags packed into one byte: the first flag is bit 0.
    /// </summary>
    public static class ByteToBoolArrayHelper
    {
        public static byte ToByte(this bool[] flags)
        {
            var value = 0;
            // Flags beyond the eighth are ignored, and a shorter array leaves the high bits clear:
            // {true, false, true} gives 0b101, which is 5.
            for (var i = 0; i < flags.Length && i < 8; i++)
            {
                if (flags[i])
                {
                    value |= 1 << i;
                }
            }

            return (byte)value;
        }

        public static bool[] ToBoolArray(this byte value)
        {
            // Always eight flags, whatever the byte.
            var flags = new bool[8];
            for (var i = 0; i < 8; i++)
            {
                flags[i] = (value & (1 << i)) != 0;
            }

            return flags;
        }
    }
}
