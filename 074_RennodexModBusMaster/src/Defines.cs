/*
 * Framing characters for the ASCII transmission mode and the three transport modes a master can
 * use.
 */
namespace Rennodex.ModBus.Master
{
    internal class ModBusConsts
    {
        public const string ASCII_BEGIN_SYMBOL = ":";
        public const string ASKII_R = "\r";
        public const string ASKII_N = "\n";
        public const string ASCII_END_SYMBOL = ASKII_R + ASKII_N;
    }

    public enum ModBusMode
    {
        Rtu, Ascii, Tcp
    }
}
