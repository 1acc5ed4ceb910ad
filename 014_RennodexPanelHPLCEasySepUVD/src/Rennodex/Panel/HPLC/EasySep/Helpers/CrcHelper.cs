/*
 * Computes a one-byte XOR checksum and checks a segment whose final byte holds the checksum of the
 * bytes before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rennodex.Panel.HPLC.EasySep.Helpers
{
	internal static class CrcHelper
	{
		public static byte CalcCrc(this IEnumerable<byte> source)
		{
			return source.Aggregate<byte, byte>(0, (current, b) => (byte) (current ^ b));
		}

		public static bool CheckCrc(this ArraySegment<byte> bytes)
		{
			var crc = bytes.Array[bytes.Count - 1];
			return bytes.Array.Take(bytes.Count - 1).CalcCrc() == crc;
		}
	}
}
