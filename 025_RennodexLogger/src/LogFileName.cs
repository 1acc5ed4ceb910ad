/*
 * Describes one log file by the timestamp and optional suffix encoded in its name, whether it is
 * gzip-compressed, its source folder and its full path. The two Convert methods build and parse
 * the name stem "stamp[ suffix]".
 */
using System;
using System.Globalization;

namespace Rennodex.Logger
{
	public class LogFileName
	{
		public DateTime DateTime { get; private set; }

		public string Suffix { get; private set; }

		public bool IsCompressed { get; private set; }

		public string Source { get; private set; }

		public string Path { get; private set; }

		internal static string Convert(DateTime datetime, string suffix)
		{
			var text = datetime.ToString(DateTimePattern, CultureInfo.InvariantCulture);
			if (!string.IsNullOrWhiteSpace(suffix)) text = $"{text} {suffix}";
			return text;
		}

		internal static bool Convert(string text, out DateTime datetime, out string suffix)
		{
			// The text must be at least as long as the 19-character stamp; anything after the
			// stamp and one separating space becomes the suffix, otherwise the suffix is null.
			suffix = text.Length > DateTimePattern.Length ? text.Substring(DateTimePattern.Length + 1) : null;
			return DateTime.TryParseExact(text.Substring(0, DateTimePattern.Length), DateTimePattern,
				CultureInfo.InvariantCulture, DateTimeStyles.None, out datetime);
		}


		private const string DateTimePattern = "yyyy-MM-dd HH-mm-ss";

		internal const string SearchPattern = "????-??-?? ??-??-??" + "*";

		internal const string Extension = ".log";


		internal LogFileName(DateTime dateTime, string suffix, bool isCompressed, string source, string path)
		{
			DateTime = dateTime;
			Suffix = suffix;
			IsCompressed = isCompressed;
			Source = source;
			Path = path;
		}
	}
}
