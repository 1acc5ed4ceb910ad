/*
 * Computes a one-byte checksum by XOR-ing all bytes together starting from zero, and checks a
 * segment whose last byte holds that checksum.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rennodex.VirtualChromatograph.EasySep.Helpers
{
  internal static class CrcHelper
  {
    public static byte CalcCrc(this IEnumerable<byte> source)
    {
        // Empty input gives 0x00; 0x01, 0x02, 0x04 gives 0x07.
        return source.Aggregate((byte)0x00, (current, b) => ((byte)(current ^ b)));
    }

    public static bool CheckCrc(this ArraySegment<byte> bytes)
    {
      var crc = bytes.Array[bytes.Count - 1];
      var calcCrc = bytes.Array.Take(bytes.Count - 1).CalcCrc();
      return calcCrc == crc;
    }
  }
}
