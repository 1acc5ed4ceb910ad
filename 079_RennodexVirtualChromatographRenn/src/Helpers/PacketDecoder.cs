/*
 * Frames packets for the wire. EncodePacket takes the whole stream, appends a CRC, escapes bytes
 * that clash with the control bytes and wraps the result in BOF/EOF. DecodePacket walks a stream
 * back into frames, removing escapes and the CRC. A CRC mismatch is only logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Rennodex.Converter.Logger;

namespace Rennodex.VirtualChromatograph.Rennodex.Helpers
{
	internal static class PacketDecoder
	{
		public const byte FrameBof = 0xC0;
		public const byte FrameEof = 0xC1;
		public const byte FrameEscape = 0x7D;

		/// <summary>
		/// Escaped bytes are XORed with this mask. For example, 0xC0 is sent as 0x7D 0xE0 and 0x7D
		/// as 0x7D 0x5D.
		/// </summary>
		public const byte FrameEscapeMask = 0x20;

		public static byte[] EncodePacket(this Stream source)
		{
			source.Position = 0;
			var buffer = new byte[source.Length];
			source.Read(buffer, 0, buffer.Length);
			var wrapped = new List<byte>(buffer);
			// The CRC goes on before escaping, so CRC bytes that equal a control byte are escaped
			// too. BitConverter uses the machine's byte order.
			wrapped.AddRange(BitConverter.GetBytes(Crc.CalcCrc(wrapped)));
			var encoded = new List<byte>();
			foreach (byte bt in wrapped)
			{
				if (bt == FrameBof || bt == FrameEof || bt == FrameEscape)
				{
					encoded.Add(FrameEscape);
					encoded.Add((byte) (bt ^ FrameEscapeMask));
				}
				else
					encoded.Add(bt);
			}

			// BOF and EOF are added after escaping, so they are the only unescaped control bytes
			// in the output.
			encoded.Insert(0, FrameBof);
			encoded.Add(FrameEof);
			return encoded.ToArray();
		}

		/// <summary>
		/// A lazy iterator: rewinding and reading start only when enumeration begins. Bytes after
		/// the last EOF are never yielded.
		/// </summary>
		public static IEnumerable<IEnumerable<byte>> DecodePacket(this Stream source)
		{
			source.Position = 0;

			byte prev = 0;
			byte current = 0;
			var frames = new List<byte>();
			while (source.Position < source.Length)
			{
				prev = current;
				current = (byte) source.ReadByte();

				if (current == FrameBof)
				{
					// пропускаем начало
				}
				else if (current == FrameEof)
				{
					// Конец пакета
					if (frames.Count == 0)
						continue;
					if (!Crc.CheckCrc(frames))
						EventsLogger.Info("PacketDecoder", "Crc Error");
					yield return Crc.TrimCrc(frames);
					frames.Clear();
				}
				else if (current == FrameEscape)
				{
					// Пропускаем Escape, устанавливаем флаг Escape на след. байте
				}
				else
				{
					// Escape bytes are never stored, so an escaped byte is recognised by looking
					// at the previous raw byte.
					if (prev == FrameEscape)
					{
						// отменяем маскирование символов начала и конца кадра
						frames.Add((byte) (current ^ FrameEscapeMask));
					}
					else
						frames.Add(current);
				}
			}
		}
	}
}
