/*
 * Copies files from disk into an Open Packaging package, naming each part by its path relative to
 * a base folder, written with forward slashes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;

namespace Rennodex.Logger.Helpers
{
	/// <summary>
	/// Расширения System.IO.Packaging.Package 
	/// </summary>
	public static partial class PackageStorageExtension
	{
		/// Заменяет все обратные слэши на прямые и удаляет слэши в начале и в конце
		private static string ConvertPathInPack(string uriString)
		{
			return uriString.Replace(@"\", "/").Trim('/');
		}

		public static void AddFiles(this Package package, string path, IEnumerable<string> filenames)
		{
			// This is the base path length plus one separator, e.g. "C:\Logs\" gives 8, so
			// "C:\Logs\A\x.log" becomes part "/A/x.log"; every filename must start with the base
			// path.
			var count = path.TrimEnd('/', '\\').Length + 1;
			foreach (var filename in filenames)
			{
				var uri = PackUriHelper.CreatePartUri(new Uri(ConvertPathInPack(filename.Substring(count)), UriKind.Relative));
				// Missing files are skipped, and FileShare.ReadWrite lets files that are still
				// open for writing be copied.
				if (!File.Exists(filename)) continue;
				using (var writeStream = package.CreatePart(uri, Extension2ContentType.Convert(Path.GetExtension(filename))).GetStream())
				using (var readStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
					readStream.CopyTo(writeStream, 1024);
			}
		}
	}
}
