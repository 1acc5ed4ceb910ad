/*
 * Frames bytes for a link: CreatePacket wraps a payload as FE, payload, XOR checksum, FD, and Read
 * runs a byte-by-byte state machine that keeps its state across calls, rebuilds each incoming
 * frame in a receive buffer and hands frames with a matching checksum to PacketReaded.
 */
using System.Linq;
using Rennodex.Converter.Logger;
using System;
using System.IO;

namespace Rennodex.Panel.HPLC.EasySep.Helpers
{
	internal class FrameProcessor
	{
		public const byte FrameBof = 0xFE;
		public const byte FrameStart = 0x55;
		public const byte FrameEof = 0xFD;

		private int _position;
		private bool _isBegin;
		private bool _isStart = false;
		private byte _length;
		private readonly byte[] _receiveBuffer = new byte[100 * 1024];
		private readonly MemoryStream _sendStream = new MemoryStream(100 * 1024);

		public void Read(ArraySegment<byte> data)
		{
			if (data.Array == null) return;
			for (var index = data.Offset; index < data.Offset + data.Count; index++)
			{
				var b = data.Array[index];
				if (_isStart)
				{
					// The byte after the start marker is the frame length; it is still stored, so
					// the buffer holds the start marker, the length, then the body.
					_length = b;
					_isStart = false;
				}
				else if (b == FrameStart && _isBegin && _length == 0x00)
				{
					_position = 0;
					_isBegin  = false;
					_isStart  = true;
				}
				else if (b == FrameEof && _length + 1 <= _position)
				{
					// With length 3, FD closes the frame only once 55, 03 and two more bytes are
					// buffered; an earlier FD is stored as data.
					var arraySegment = new ArraySegment<byte>(_receiveBuffer, 0, _position);
					if (!arraySegment.CheckCrc())
					{
					   EventsLogger.Info(this, "Несоответствие контрольной суммы {0}", string.Join(" ", _receiveBuffer.Take(arraySegment.Count).Select(by => by.ToString("X2"))));
					}
					else
					{
						// The packet is delivered only when the checksum matches.
						PacketReaded.Invoke(arraySegment);
					}

					_length = 0x00;
					continue;
				}
				else if (b == FrameBof && _length == 0x00)
				{
					_isBegin = true;
					continue;
				}

				if (_position >= _receiveBuffer.Length)
				{
					Reset();
					continue;
				}

				if (_position >= 0) _receiveBuffer[_position++] = b;
			}
		}

		public Action<ArraySegment<byte>> PacketReaded { get; set; }

		public void Reset()
		{
			// A position of -1 makes the write step drop bytes until the next FE 55 sets the
			// position back to 0.
			_position = -1;
			_isBegin  = false;
			_isStart  = false;
			_length   = 0x00;
		}

		public ArraySegment<byte> CreatePacket(System.Collections.Generic.IEnumerable<byte> source)
		{
			_sendStream.Position = 0;
			var crc = source.CalcCrc();
			_sendStream.WriteByte(FrameBof);
			foreach (var b in source)
			{
				_sendStream.WriteByte(b);
			}
			_sendStream.WriteByte(crc);
			_sendStream.WriteByte(FrameEof);
			return new ArraySegment<byte>(_sendStream.GetBuffer(), 0, (int) _sendStream.Position);
		}
	}
}
