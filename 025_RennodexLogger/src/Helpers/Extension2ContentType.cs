/*
 * Maps a file extension, including its leading dot, to the MIME content type used for package
 * parts; a null or unlisted extension falls back to application/octet-stream.
 */
using System.Collections.Generic;

namespace Rennodex.Logger.Helpers
{
	internal static class Extension2ContentType
	{
		/// <summary>
		/// Keys use the default case-sensitive comparer, so ".TXT" is not found, and log extensions
		/// such as ".log" or ".gz" are not listed either.
		/// </summary>
		private static readonly Dictionary<string, string> Dictionary = new Dictionary<string, string>
		{
			{".txt", "text/plain"},
			{".csv", "text/plain"},
			{".tab", "text/plain"},
			{".htm", "text/html"},
			{".html", "text/html"},
			{".xml", "text/xml"},
			{".rtf", "text/richtext"},
			{".doc", "text/richtext"},
			{".rels", @"application/vnd.openxmlformats-package.relationships+xml"},
			{".psmdcp", @"application/vnd.openxmlformats-package.core-properties+xml"},
			{".psdsor", @"application/vnd.openxmlformats-package.digital-signature-origin"},
			{".psdsxs", @"application/vnd.openxmlformats-package.digital-signature-xmlsignature+xml"}
		};

		public static string Convert(string fileExtension)
		{
			return Dictionary.TryGetValue(fileExtension ?? string.Empty, out var contentType) ? contentType : "application/octet-stream";
		}
	}
}
