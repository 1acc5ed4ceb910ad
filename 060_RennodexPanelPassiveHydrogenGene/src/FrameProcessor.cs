/*
 * Splits a byte stream into newline-terminated lines kept in one 1024-byte buffer, and passes each
 * line without its "\n" to PacketBuilded; a partial line survives between Read calls until Reset.
 */
using System;

namespace Rennodex.Panel.Passive.HydrogenGeneratorUltra
{
	/// <summary>
	/// Сборка строк с разделителем "\n"; при переполнении буфера накопленное отдаётся как строка.
	/// </summary>
	class FrameProcessor
	{
		public Action<ArraySegment<byte>> PacketBuilded { get; set; }

		/// <summary>Буфер строки.</summary>
		private readonly byte[] _buffer = new byte[1024];
		private int _position;

		public void Reset()
		{
			_position = 0;
		}

		public void Read(ArraySegment<byte> data)
		{
			if (data.Array == null) return;
			for (var i = data.Offset; i < data.Offset + data.Count; i++)
			{
				var current = data.Array[i];
				if (current == '\n' || _position == _buffer.Length)
				{
					// The segment points into the shared buffer, which is overwritten after this
					// call returns.
					PacketBuilded?.Invoke(new ArraySegment<byte>(_buffer, 0, _position));
					_position = 0;
					if (current == '\n') continue;
				}
				_buffer[_position++] = current;
			}
		}
	}
}
