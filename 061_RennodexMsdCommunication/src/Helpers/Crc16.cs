using System.Collections.Generic;

namespace Rennodex.Msd.Communication.Helpers
{
    /// <summary>
    /// Running CRC-16/X-25 (the one of the frame protocol) over the bytes added so far.
    /// </summary>
    public class Crc16
    {
        private int _crc = 0xFFFF;

        public ushort Result
        {
            get { return (ushort)(_crc ^ 0xFFFF); }
        }

        public void Add(IEnumerable<byte> bytes)
        {
            foreach (var b in bytes)
            {
                _crc ^= b;
                for (var bit = 0; bit < 8; bit++)
                {
                    _crc = (_crc & 1) != 0 ? (_crc >> 1) ^ 0x8408 : _crc >> 1;
                }
            }
        }
    }
}
