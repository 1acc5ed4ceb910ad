using System.IO;

namespace Rennodex.VirtualChromatograph.Sykam.Helpers
{
    public static class StreamHelper
    {
        /// <summary>
        /// Puts the stream at a register: registers are two bytes, counted from offset.
        /// </summary>
        public static void SetAddress(Stream stream, ushort address, ushort offset = 0)
        {
            stream.Position = (address - offset) * 2;
        }
    }
}
