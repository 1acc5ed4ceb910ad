/*
 * Turns a received byte stream into packets and builds outgoing ones. Read keeps its state in
 * fields between calls, so a frame may span several chunks: a begin byte, a start byte and a
 * length byte open it, and an end byte closes it. Each closed frame goes to PacketReaded even on a
 * checksum mismatch, which is only logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rennodex.Converter.Logger;

namespace Rennodex.VirtualChromatograph.EasySep.Helpers
{
  internal class FrameProcessor
  {
    public Action<ArraySegment<byte>> PacketReaded { get; set; }

    public void Read(ArraySegment<byte> data)
    {
      if (data.Array == null)
      {
        return;
      }

      for (var i = data.Offset; i < data.Count; i++)
      {
        var b = data.Array[i];
        
        if (_isStart)
        {
          // The length byte that follows a start byte is kept in _length and is not stored.
          _length = b;
          _isStart = false;
          continue;
        }

        switch (b)
        {
          case FrameStart:
            if (_isBegin && _length == 0x00)
            {
              // Storing restarts at 0; the start byte itself falls through to the store below and
              // becomes the packet's first byte.
              _position = 0;
              _isBegin = false;
              _isStart = true;
            }

            break;
          case FrameEof:
            // For length 3, an end byte closes the frame only once at least 4 bytes are stored; an
            // earlier end byte is stored as data.
            if (_length + 1 <= _position)
            {
              var packet = new ArraySegment<byte>(_receiveBuffer, 0, _position);

              if (!packet.CheckCrc())
              {
                EventsLogger.Info(this, "Несоответствие контрольной суммы {0}",
                  string.Join(" ", _receiveBuffer.Take(packet.Count).Select(by => by.ToString("X2"))));
              }

              PacketReaded(packet);
              _length = 0;
              continue;
            }

            break;
          case FrameBof:
            if (_length == 0x00)
            {
              _isBegin = true;
              continue;
            }

            break;
        }

        if (_position >= 0)
        {
          _receiveBuffer[_position++] = b;
        }
      }
    }

    public void Reset()
    {
      _position = -1;
      _isBegin = false;
      _isStart = false;
      _length = 0x00;
    }

    public ArraySegment<byte> CreatePacket(IEnumerable<byte> source)
    {
      _sendStream.Position = 0;
      _sendStream.WriteByte(FrameBof);
      var checkCrc = source.CalcCrc();
      foreach (var b in source)
      {
        _sendStream.WriteByte(b);
      }

      _sendStream.WriteByte(checkCrc);
      _sendStream.WriteByte(FrameEof);
      // The segment uses the stream's own buffer, so the next CreatePacket call overwrites it.
      return new ArraySegment<byte>(_sendStream.GetBuffer(), 0, (int)_sendStream.Position);
    }

    public const byte FrameBof = 0xFE;
    public const byte FrameStart = 0x55;
    public const byte FrameEof = 0xFD;

    readonly byte[] _receiveBuffer = new byte[102400];
    readonly MemoryStream _sendStream = new MemoryStream(102400);

    int _position;
    bool _isBegin;
    bool _isStart;
    byte _length;
  }
}
