/*
 * Reads "time|thread|level|text" lines back into LogEntry objects from a plain or gzip-compressed
 * stream and undoes the writer's escaping. The object is its own enumerator: GetEnumerator rewinds
 * the stream to its starting position and builds a fresh reader, so only one enumeration can run
 * at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;

namespace Rennodex.Logger
{
	/// <summary>
	/// Читает файл содержащий записи лога во внутреннем формате
	/// </summary>
	internal class StreamLogReader : IEnumerator<LogEntry>, IEnumerable<LogEntry>
	{
		private readonly Stream _stream;
		private readonly bool _compress;
		private readonly long _position;

		private StreamReader _reader;

		private LogEntry _current;

		bool IEnumerator.MoveNext()
		{
			try
			{
				// Any exception while reading, such as one from a truncated gzip stream, ends the
				// enumeration instead of propagating.
				var success = Read(out var dateTime, out var level, out var thread, out var text);
				_current = success ? new LogEntry(dateTime, level, thread, text) : null;
				return success;
			}
			catch
			{
				return false;
			}
		}

		void IEnumerator.Reset()
		{
			_stream.Position = _position;
			// The previous StreamReader is not disposed, since disposing it would also close
			// _stream.
			_reader = new StreamReader(_compress ? new GZipStream(_stream, CompressionMode.Decompress) : _stream);
			_current = null;
		}

		LogEntry IEnumerator<LogEntry>.Current => _current;

		object IEnumerator.Current => _current;

		public IEnumerator<LogEntry> GetEnumerator()
		{
			((IEnumerator) this).Reset();
			return this;
		}


		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		void IDisposable.Dispose()
		{
			_reader?.Dispose();
			_stream.Dispose();
		}


		protected bool Read(out string dateTime, out string level, out string thread, out string text)
		{
			dateTime = thread = level = text = null;
			string line;
			// Blank lines are skipped, and null means the end of the stream.
			do
			{
				line = _reader.ReadLine();
				if (line == null) return false;
			} while (line.Length <= 0);
			// The split makes at most four parts, so a '|' inside the text stays in it, e.g. "T|7
			// Main|Info|a|b" gives the text "a|b"; shorter lines leave the missing fields null.
			var parts = line.Split(new[] { LogEntry.FieldSeparator }, 4);
			if (parts.Length > 0) dateTime = parts[0];
			if (parts.Length > 1) thread = parts[1];
			if (parts.Length > 2) level = parts[2];
			// Reverses the writer's escaping of backslashes and line breaks in one pass.
			if (parts.Length > 3) text = Regex.Replace(parts[3], @"\\[\\rn]", m => m.Value == @"\r" ? "\r" : m.Value == @"\n" ? "\n" : @"\");
			// Lines without a level are read as errors.
			if (string.IsNullOrEmpty(level)) level = LogLevel.Error;
			return true;
		}


		public StreamLogReader(Stream stream, bool compress = false)
		{
			_stream = stream;
			_compress = compress;
			_position = stream.Position;
		}

		public StreamLogReader(string filename, bool compress = false) :
			this(new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), compress)
		{
		}
	}
}
