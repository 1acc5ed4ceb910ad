/*
 * Marker-scanning helpers for byte streams. SeekTo leaves the position on the next marker.
 * ReadToMarker returns bytes up to and including the marker, or null with the position restored.
 * ReadFrames joins every complete marker-terminated chunk and leaves an unterminated tail unread.
 */
using System.Collections.Generic;
using System.IO;

namespace Rennodex.VirtualChromatograph.Rennodex.Helpers
{
	internal static class StreamHelper
	{
		public static bool SeekTo(this Stream stream, byte marker)
		{
			int current = -1;
			while (current != marker && stream.Length > stream.Position)
				current = stream.ReadByte();
			// Steps back so the marker is the next byte read; without a match the position stays
			// at the end.
			if (current == marker)
				stream.Position--;
			return current == marker;
		}

		public static byte[] ReadToMarker(this Stream stream, byte marker)
		{
			var bytes = new List<byte>();
			int current = -1;
			while (current != marker && stream.Length > stream.Position)
			{
				current = stream.ReadByte();
				bytes.Add((byte) current);
			}

			if (current != marker)
				// оттолкнулись и ничего не нашли! Сбрасываем позицию
				stream.Position = stream.Length - bytes.Count;

			return current == marker ? bytes.ToArray() : null;
		}

		public static byte[] ReadFrames(this Stream stream, byte delimeter)
		{
			var bytes = new List<byte>();
			byte[] read;
			while ((read = ReadToMarker(stream, delimeter)) != null)
				bytes.AddRange(read);
			return bytes.ToArray();
		}

		public static byte[] ReadToEnd(this Stream stream)
		{
			// Sized to the bytes left from the current position; a single Read call is expected to
			// fill it.
			var bytes = new byte[stream.Length - stream.Position];
			stream.Read(bytes, 0, bytes.Length);
			return bytes;
		}
	}
}
