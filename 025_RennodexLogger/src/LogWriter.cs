/*
 * Provides three ILogWriter implementations: one discards everything, one formats each entry as a
 * single "thread|level|text" string for a delegate, and one appends "time|thread|level|text" lines
 * to a stream. In the two writing classes the level helpers pass through Write into
 * WriteCollapsed. The stream writer also lets consecutive entries of the same non-empty type
 * replace one another.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace Rennodex.Logger
{
	internal class NullLogWriter : ILogWriter
	{
		public void Error(Exception exception)
		{
		}

		public void Error(string format, params object[] arguments)
		{
		}

		public void Warn(string format, params object[] arguments)
		{
		}

		public void Info(string format, params object[] arguments)
		{
		}

		public void Debug(string format, params object[] arguments)
		{
		}

		public void Write(string level, string format, params object[] arguments)
		{
		}

		public void WriteCollapsed(string type, string level, string format, params object[] arguments)
		{
		}

		public string Target => "nul";
	}


	internal class LineLogWriter : ILogWriter
	{
		private readonly int _threadId = Thread.CurrentThread.ManagedThreadId;
		private readonly StringBuilder _writer = new StringBuilder(4096);

		private readonly Action<string> _writeLine;


		public void Error(Exception exception)
		{
			// This is passed without arguments, so braces in the exception text are never treated
			// as format items.
			Write(LogLevel.Error, exception.ToString());
		}

		public void Error(string format, params object[] arguments)
		{
			Write(LogLevel.Error, format, arguments);
		}

		public void Warn(string format, params object[] arguments)
		{
			Write(LogLevel.Warn, format, arguments);
		}

		public void Info(string format, params object[] arguments)
		{
			Write(LogLevel.Info, format, arguments);
		}

		public void Debug(string format, params object[] arguments)
		{
			Write(LogLevel.Debug, format, arguments);
		}

		public void Write(string level, string format, params object[] arguments)
		{
			WriteCollapsed(null, level, format, arguments);
		}

		public string Target { get; private set; }


		public void WriteCollapsed(string type, string level, string format, params object[] arguments)
		{
			var thread = Thread.CurrentThread;
			// The writer shares one builder, so the lock keeps concurrent entries from mixing.
			lock (_writer)
			{
				_writer.Clear();
				_writer.Append(thread.ManagedThreadId);
				// A named thread shows its id and name; otherwise the thread that constructed the
				// writer adds " Main" and pool threads add " Pool", e.g. "7 Main" or "12 Pool".
				if (!string.IsNullOrEmpty(thread.Name))
				{
					_writer.Append(@" ");
					_writer.Append(thread.Name);
				}
				else
				{
					if (thread.ManagedThreadId == _threadId) _writer.Append(@" Main");
					if (thread.IsThreadPoolThread) _writer.Append(@" Pool");
				}
				_writer.Append(LogEntry.FieldSeparator);
				_writer.Append(level);
				_writer.Append(LogEntry.FieldSeparator);
				// Without arguments the text is appended as it is, so a message containing braces
				// is not parsed as a format string.
				if (arguments.Length != 0)
					_writer.AppendFormat(format, arguments);
				else
					_writer.Append(format);
				// Carriage returns are dropped and a tab is added after each newline, so
				// continuation lines appear indented under their entry.
				_writeLine(_writer.Replace("\r", string.Empty).Replace("\n", "\n\t").ToString());
			}
		}


		public LineLogWriter(Action<string> writerLine, string target)
		{
			_writeLine = writerLine;
			Target = target;
		}
	}


	/// <summary>
	/// Записывает в поток лог-записи во внутреннем формате
	/// </summary>
	internal class StreamLogWriter : ILogWriter, IDisposable
	{
		private readonly int _threadId = Thread.CurrentThread.ManagedThreadId;
		private readonly StreamWriter _writer;
		private readonly StringBuilder _builder = new StringBuilder(4096);

		/// <summary>
		/// These track a run of collapsed entries: the type of the last entry and the stream offset
		/// where its run began.
		/// </summary>
		private string _lastType;
		private long _lastPosition;

		public void Error(Exception exception)
		{
			Write(LogLevel.Error, exception.ToString());
		}

		public void Error(string format, params object[] arguments)
		{
			Write(LogLevel.Error, format, arguments);
		}

		public void Warn(string format, params object[] arguments)
		{
			Write(LogLevel.Warn, format, arguments);
		}

		public void Info(string format, params object[] arguments)
		{
			Write(LogLevel.Info, format, arguments);
		}

		public void Debug(string format, params object[] arguments)
		{
			Write(LogLevel.Debug, format, arguments);
		}

		public void Write(string level, string format, params object[] arguments)
		{
			WriteCollapsed(null, level, format, arguments);
		}

		public string Target { get; private set; }


		public void Dispose()
		{
			lock (_writer)
			{
				_writer.Dispose();
			}
		}


		public void WriteCollapsed(string type, string level, string format, params object[] arguments)
		{
			var datetime = DateTime.Now;
			var thread = Thread.CurrentThread;
			lock (_writer)
			{
				// A repeat of the same non-empty type truncates the stream back to where its run
				// began, so only the newest entry remains, e.g. three "progress" entries in a row
				// leave one line; a null or different type starts a new run.
				if (_lastType == type && !string.IsNullOrEmpty(type))
					_writer.BaseStream.SetLength(_lastPosition);
				else
				{
					_lastPosition = _writer.BaseStream.Position;
					_lastType = type;
				}
				_writer.Write(LogEntry.Convert(datetime));
				_writer.Write(LogEntry.FieldSeparator);
				_writer.Write(thread.ManagedThreadId);
				if (!string.IsNullOrEmpty(thread.Name))
				{
					_writer.Write(@" ");
					_writer.Write(thread.Name);
				}
				else
				{
					if (thread.ManagedThreadId == _threadId) _writer.Write(@" Main");
					if (thread.IsThreadPoolThread) _writer.Write(@" Pool");
				}
				_writer.Write(LogEntry.FieldSeparator);
				_writer.Write(level);
				_writer.Write(LogEntry.FieldSeparator);
				// An empty format writes just the three fields and a line end, so the text reads
				// back as empty.
				if (string.IsNullOrEmpty(format))
					_writer.WriteLine();
				else
				{
					_builder.Clear();
					if (arguments.Length != 0)
						_builder.AppendFormat(format, arguments);
					else
						_builder.Append(format);
					// Line breaks are escaped so that each entry always takes exactly one line;
					// backslashes are escaped first, so a backslash followed by n in the text is
					// not read back as a line break.
					_writer.WriteLine(_builder.Replace(@"\", @"\\").Replace("\r", @"\r").Replace("\n", @"\n").ToString());
				}
				// Flushing after every entry keeps BaseStream.Position at the end of the written
				// data, which the truncation above relies on.
				_writer.Flush();
			}
		}


		public StreamLogWriter(Stream stream, int bufferSize = 8192)
		{
			// A bufferSize of zero or less writes straight to the given stream.
			if (bufferSize > 0) stream = new BufferedStream(stream, bufferSize);
			_writer = new StreamWriter(stream);
		}

		/// <summary>
		/// CreateNew throws IOException if the file exists, which GetLogWriter uses to pick another
		/// name, and FileShare.Read lets readers open the file while it is being written; only this
		/// constructor sets Target.
		/// </summary>
		public StreamLogWriter(string filename, int bufferSize = 8192) :
			this(new FileStream(filename, FileMode.CreateNew, FileAccess.Write, FileShare.Read), bufferSize)
		{
			Target = filename;
		}
	}
}
