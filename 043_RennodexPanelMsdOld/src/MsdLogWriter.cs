/*
 * Adapts ILogWriter to EventsLogger and tags every entry with the source "MsdLogWriter".
 */
using System;
using Rennodex.Logger;
using Rennodex.Converter.Logger;

namespace Rennodex.Panel.MsdOld
{
	class MsdLogWriter : ILogWriter
	{
		public void Error(Exception exception)
		{
			EventsLogger.Error("MsdLogWriter", exception, "");
		}

		public void Error(string format, params object[] arguments)
		{
			// The message is formatted here and wrapped in an Exception so it goes through the
			// exception overload of EventsLogger.Error.
			EventsLogger.Error("MsdLogWriter", new Exception(String.Format(format, arguments)), "");
		}

		/// <summary>
		/// Warn, Write and WriteCollapsed all log at Info level, and their level and type arguments
		/// are dropped.
		/// </summary>
		public void Warn(string format, params object[] arguments)
		{
			EventsLogger.Info("MsdLogWriter", format, arguments);
		}

		public void Info(string format, params object[] arguments)
		{
			EventsLogger.Info("MsdLogWriter", format, arguments);
		}

		public void Debug(string format, params object[] arguments)
		{
			EventsLogger.Debug("MsdLogWriter", format, arguments);
		}

		public void Write(string level, string format, params object[] arguments)
		{
			EventsLogger.Info("MsdLogWriter", format, arguments);
		}

		public void WriteCollapsed(string type, string level, string format, params object[] arguments)
		{
			EventsLogger.Info("MsdLogWriter", format, arguments);
		}

		/// <summary>
		/// Target is only stored; nothing in this class reads it.
		/// </summary>
		public string Target { get; set; }
	}
}
