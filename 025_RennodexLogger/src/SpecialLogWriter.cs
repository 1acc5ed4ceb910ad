/*
 * Exposes four shared writers, each created on first access: one that discards entries, one that
 * formats them and drops the result, one for the console, and a file writer.
 */
using System;
using System.Reflection;

namespace Rennodex.Logger
{
	public static class SpecialLogWriter
	{
		private static readonly Lazy<ILogWriter> LazyNull =
			new Lazy<ILogWriter>(() => new NullLogWriter());

		private static readonly Lazy<ILogWriter> LazyDebug =
			new Lazy<ILogWriter>(() => new LineLogWriter(s => { }, "dbg"));

		private static readonly Lazy<ILogWriter> LazyStdOut =
			new Lazy<ILogWriter>(() => new LineLogWriter(Console.WriteLine, "con"));

		/// <summary>
		/// This writer logs under a source named after the entry assembly, or after the calling
		/// assembly when there is no entry assembly.
		/// </summary>
		private static readonly Lazy<ILogWriter> LazyFile =
			new Lazy<ILogWriter>(() => LogManager.GetLogWriter((Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly()).GetName().Name));

		public static ILogWriter Null => LazyNull.Value;

		public static ILogWriter Debug => LazyDebug.Value;

		public static ILogWriter StdOut => LazyStdOut.Value;

		public static ILogWriter File => LazyFile.Value;
	}
}
