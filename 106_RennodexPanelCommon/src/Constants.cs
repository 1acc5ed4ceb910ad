namespace Rennodex.Panel.Common.Primitives.Constants
{
    /// <summary>
    /// Codes shared by the instrument plugins.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Ion polarity as the MSD method stores it: the character code of its sign.
        /// </summary>
        public static class Polarity
        {
            public const byte Positive = (byte)'+';
            public const byte Negative = (byte)'-';
        }
    }
}
