/*
 * Defines the level names written into the level field of each entry; Items yields these five
 * names in the order Error, Warn, Info, Debug, Log.
 */
using System.Collections.Generic;

namespace Rennodex.Logger
{
	public static class LogLevel
	{
		public const string Error = "Error";
		public const string Warn = "Warn";
		public const string Info = "Info";
		public const string Debug = "Debug";
		public const string Log = "Log";

		public static IEnumerable<string> Items
		{
			get
			{
				yield return Error;
				yield return Warn;
				yield return Info;
				yield return Debug;
				yield return Log;
			}
		}
	}
}
