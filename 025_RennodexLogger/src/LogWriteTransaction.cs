/*
 * Brackets a block with two entries: "BEGIN" plus the format on construction, and "END" plus the
 * same format and arguments on disposal, e.g. "BEGIN Load {0}" and "END Load {0}".
 */
using System;

namespace Rennodex.Logger
{
	public struct LogWriteTransaction : IDisposable
	{
		private readonly Action<string, object[]> _write;
		private readonly string _format;
		private readonly object[] _arguments;

		void IDisposable.Dispose()
		{
			_write($"END {_format}", _arguments);
		}

		public LogWriteTransaction(Action<string, object[]> write, string  format, params object[] arguments)
		{
			_write  = write;
			_format = format;
			_arguments = arguments;
			_write($"BEGIN {_format}", _arguments);
		}
	}
}
