/*
 * Defines a binary log of timed Rx/Tx data, with a writer and a reader for it. A file starts with
 * an uncompressed header: an 8-byte signature, start ticks, duration ticks at offset 16, then
 * type, address and profile as length-prefixed UTF-8 strings. A Deflate stream of records follows,
 * each record holding time ticks, a direction byte, an Int32 length and the data. PlayerLogWriter
 * rewrites the duration in place as it flushes, so the file can be read while it is still being
 * written. PlayerLogReader returns records until the data ends or turns invalid, which it signals
 * with null.
 */
using System.Diagnostics;
using System.Text;

using System.IO.Compression;

namespace Rennodex.Panel.Common;

public static class PlayerLog
{
    /// <summary>
    /// The signature is eight bytes, so the start ticks sit at offset 8 and the duration at offset
    /// 16, matching DurationOffset.
    /// </summary>
    internal static readonly byte[] Signature = Encoding.ASCII.GetBytes("CHRPLOG\x01");

    public const string Extension = ".plog";

    public const byte Rx = 0;
    public const byte Tx = 1;

    internal const int DurationOffset = 16;
    /// <summary>
    /// Caps a record's length field at 16 MiB, so a corrupt length stops reading instead of
    /// allocating a huge array.
    /// </summary>
    internal const int MaxRecordLength = 1024 * 1024 * 16;

    public static PlayerLogHeader ReadHeader(string fileName)
    {
        try
        {
            // A missing or locked file throws an IOException subclass and gives null;
            // UnauthorizedAccessException is not an IOException and propagates.
            using var file = Open(fileName);
            return ReadHeader(file, fileName);
        }
        catch (IOException)
        {
            return null;
        }
    }

    /// <summary>
    /// These sharing flags let the file be opened while PlayerLogWriter still holds it with write
    /// access.
    /// </summary>
    internal static FileStream Open(string fileName) =>
        new(fileName, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete);

    internal static PlayerLogHeader ReadHeader(Stream file, string fileName)
    {
        // leaveOpen is true and the reader is never disposed, so the stream stays usable for the
        // Deflate reader that follows.
        var reader = new BinaryReader(file, Encoding.UTF8, true);
        try
        {
            // A short or different signature means the file is not a player log.
            if (!reader.ReadBytes(Signature.Length).SequenceEqual(Signature))
                return null;
            // The read order must match the writer's. DataSize is the number of compressed bytes
            // after the header.
            return new PlayerLogHeader
            {
                FileName = fileName,
                Start = new DateTime(reader.ReadInt64()),
                Duration = new TimeSpan(reader.ReadInt64()),
                Type = reader.ReadString(),
                Address = reader.ReadString(),
                Profile = reader.ReadString(),
                DataSize = file.Length - file.Position
            };
        }
        catch (EndOfStreamException)
        {
            return null;
        }
    }
}

public class PlayerLogHeader
{
    public string FileName { get; set; }
    public string Type { get; set; }
    public string Address { get; set; }
    public string Profile { get; set; }
    public DateTime Start { get; set; }
    public TimeSpan Duration { get; set; }
    public DateTime End => Start + Duration;
    public long DataSize { get; set; }

    public bool IsEmpty => DataSize <= 8L;
    /// <summary>
    /// Takes the text before the first colon, so "host:1234" gives "host"; a null Address gives an
    /// empty string.
    /// </summary>
    public string Ip => (Address ?? "").Split(':')[0];
}

public class PlayerLogRecord
{
    public TimeSpan Time { get; set; }
    public byte Direction { get; set; }
    public byte[] Data { get; set; }
}


public class PlayerLogWriter : IDisposable
{
    /// <summary>
    /// Guards writes, flushes and Dispose, so records from different threads never interleave in
    /// the Deflate stream.
    /// </summary>
    readonly object _sync = new();
    /// <summary>
    /// Starts at construction; times for records written through the segment overload are offsets
    /// from this moment.
    /// </summary>
    readonly Stopwatch _clock = Stopwatch.StartNew();
    readonly FileStream _file;
    /// <summary>
    /// Writes the raw header bytes, while _writer below writes compressed records through _deflate
    /// into the same file.
    /// </summary>
    readonly BinaryWriter _fileWriter;
    readonly DeflateStream _deflate;
    readonly BinaryWriter _writer;
    /// <summary>
    /// Holds the record time of the last flush, which is compared against FlushInterval.
    /// </summary>
    TimeSpan _flushed;
    bool _disposed;

    public PlayerLogWriter(string fileName, string type, string address, string profile)
    {
        // FileMode.Create truncates an existing file, and FileShare.Read lets PlayerLog.Open read
        // it at the same time.
        _file = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
        _fileWriter = new BinaryWriter(_file, Encoding.UTF8, true);
        _fileWriter.Write(PlayerLog.Signature);
        _fileWriter.Write(DateTime.Now.Ticks);
        // Writes a zero duration for now; Flush and Dispose overwrite it at DurationOffset.
        _fileWriter.Write(0L);
        _fileWriter.Write(type ?? "");
        _fileWriter.Write(address ?? "");
        _fileWriter.Write(profile ?? "");
        // Flushing before the Deflate stream exists keeps the header uncompressed and ahead of the
        // compressed data.
        _fileWriter.Flush();
        _deflate = new DeflateStream(_file, CompressionLevel.Optimal, true);
        _writer = new BinaryWriter(_deflate, Encoding.UTF8, true);
    }

    public TimeSpan Elapsed => _clock.Elapsed;

    public void Write(byte direction, ArraySegment<byte> data)
    {
        // A segment with no array or no bytes writes nothing.
        if (data.Array == null || data.Count == 0)
            return;
        lock (_sync)
        {
            if (_disposed)
                return;
            WriteRecord(direction, _clock.Elapsed, data.Array, data.Offset, data.Count);
        }
    }

    /// <summary>
    /// Uses the caller's time instead of the clock, so flush timing also follows these times.
    /// </summary>
    public void Write(byte direction, TimeSpan time, byte[] data)
    {
        if (data == null || data.Length == 0)
            return;
        lock (_sync)
        {
            if (_disposed)
                return;
            WriteRecord(direction, time, data, 0, data.Length);
        }
    }

    void WriteRecord(byte direction, TimeSpan time, byte[] data, int offset, int count)
    {
        _writer.Write(time.Ticks);
        _writer.Write(direction);
        _writer.Write(count);
        _writer.Write(data, offset, count);
        // Flushes at most about once per second of record time. For example, records at 0.4 s, 0.9
        // s and 1.2 s flush only at 1.2 s, after which _flushed is 1.2 s.
        if (time - _flushed >= FlushInterval)
            Flush(time);
    }

    void Flush(TimeSpan duration)
    {
        // Flushing the writer and then the Deflate stream pushes the buffered records out as
        // complete data, so a reader can decompress everything written so far.
        _writer.Flush();
        _deflate.Flush();
        // Saves the append position, patches the header duration, then restores the position so
        // the next compressed bytes continue where they stopped.
        var position = _file.Position;
        _file.Position = PlayerLog.DurationOffset;
        _fileWriter.Write(duration.Ticks);
        _fileWriter.Flush();
        _file.Position = position;
        _file.Flush();
        _flushed = duration;
    }


    public void Dispose()
    {
        lock (_sync)
        {
            if (_disposed)
                return;
            _disposed = true;
            // The final duration is the clock time at disposal, not the time of the last record.
            var duration = _clock.Elapsed;
            _writer.Flush();
            // Disposing the Deflate stream writes its final block, and its leaveOpen flag keeps
            // _file open for the header update that follows.
            _deflate.Dispose();
            _file.Position = PlayerLog.DurationOffset;
            _fileWriter.Write(duration.Ticks);
            _fileWriter.Flush();
            _file.Dispose();
        }
    }

    static readonly TimeSpan FlushInterval = TimeSpan.FromSeconds(1);
}

public class PlayerLogReader : IDisposable
{
    readonly FileStream _file;
    readonly DeflateStream _deflate;
    readonly BinaryReader _reader;

    public PlayerLogReader(string fileName)
    {
        // On a bad header the file is closed before throwing, because a constructor that throws
        // never gives the caller an object to dispose.
        _file = PlayerLog.Open(fileName);
        Header = PlayerLog.ReadHeader(_file, fileName);
        if (Header == null)
        {
            _file.Dispose();
            throw new InvalidDataException("Файл " + fileName + " - не лог плеера");
        }
        // Decompression starts right after the header, where ReadHeader left the stream position.
        _deflate = new DeflateStream(_file, CompressionMode.Decompress);
        _reader = new BinaryReader(_deflate, Encoding.UTF8, true);
    }

    public PlayerLogHeader Header { get; }

    /// <summary>
    /// Returns null at the end of the data, on a length outside 0 to MaxRecordLength, on a
    /// truncated record, or on corrupt compressed data.
    /// </summary>
    public PlayerLogRecord Read()
    {
        try
        {
            var record = new PlayerLogRecord
            {
                Time = new TimeSpan(_reader.ReadInt64()),
                Direction = _reader.ReadByte(),
            };
            var length = _reader.ReadInt32();
            if (length < 0 || length > PlayerLog.MaxRecordLength)
                return null;
            record.Data = _reader.ReadBytes(length);
            // ReadBytes returns fewer bytes when the stream ends early, which marks a cut-off
            // record, for example one from a writer that is still running.
            return record.Data.Length == length ? record : null;
        }
        catch (EndOfStreamException)
        {
            return null;
        }
        catch (InvalidDataException)
        {
            return null;
        }
    }

    public void Dispose()
    {
        _reader.Dispose();
        _deflate.Dispose();
        _file.Dispose();
    }
}
