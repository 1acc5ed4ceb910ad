/*
 * Holds one log record as the raw text fields read from a file, together with the file it came
 * from, and offers a plain-text or regex search over all of them.
 */
using System;
using System.Text.RegularExpressions;

namespace Rennodex.Logger
{
	public class LogEntry
	{
		internal const char FieldSeparator = '|';

		public string DateTime { get; private set; }

		public string Level { get; private set; }

		public string Thread { get; private set; }

		public string Text { get; private set; }

		public LogFileName FileName { get; internal set; }

		private static bool Contains(string input, string pattern, bool ignoreCase, bool useRegex)
		{
			if (string.IsNullOrEmpty(input) || string.IsNullOrEmpty(pattern)) return false;
			return useRegex
				? Regex.IsMatch(input, pattern, ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None)
				: input.IndexOf(pattern, ignoreCase ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture) >= 0;
		}

		public bool Contains(string value, bool ignoreCase, bool useRegex)
		{
			// True when the pattern occurs in any field or in the source name of the entry's file;
			// an empty pattern never matches, and neither does an empty field.
			return Contains(DateTime, value, ignoreCase, useRegex) ||
				   Contains(Level, value, ignoreCase, useRegex) ||
				   Contains(Thread, value, ignoreCase, useRegex) ||
				   Contains(Text, value, ignoreCase, useRegex) ||
				   Contains(FileName?.Source, value, ignoreCase, useRegex);
		}
		
		/// <summary>
		/// Zero-padded, with the most significant part first, so ordinal comparison of these
		/// strings orders entries by time, which the merge in LogManager relies on.
		/// </summary>
		private const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss.fff";

		internal static string Convert(DateTime datetime)
		{
			return datetime.ToString(DateTimeFormat);
		}

		internal LogEntry(string dateTime, string level, string thread, string text)
		{
			DateTime = dateTime;
			Level = level;
			Thread = thread;
			Text = text;
		}
	}
}
