/*
 * Manages a tree of log folders under a common application data root; each subfolder path is a
 * source holding timestamp-named log files. Writers get a file name that is unique within their
 * source. Readers open the files chosen by period, suffix or recency and merge their entries by
 * timestamp string into one sequence. Sweep deletes old files, gzips the rest and removes empty
 * folders, children first, while Export and Import move files to and from Open Packaging packages
 * with root-relative part names.
 */
using Rennodex.Logger.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.IO.Packaging;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Rennodex.Logger
{
	public static class LogManager
	{
		/// <summary>
		/// Computed once, on first use: the common application data folder followed by
		/// Rennodex\Logs.
		/// </summary>
		private static readonly Lazy<string> LazyRoot =
			new Lazy<string>(() =>
				Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Rennodex", "Logs"));

		public static string RootPath => LazyRoot.Value;

		/// <summary>
		/// Возвращает относительные (к каталогу логов) пути известных источников
		/// </summary>
		private static IEnumerable<string> GetSources(string rootPath)
		{
			// Depth-first and sorted at each level, with each parent before its children, as paths
			// relative to rootPath; e.g. folders X, X\Y and Z give "X", "X\Y", "Z".
			if (!Directory.Exists(rootPath)) yield break;
			foreach (var path in Directory.EnumerateDirectories(rootPath).OrderBy(s => s))
			{
				var source = Path.GetFileName(path);
				yield return source;
				foreach (var by in GetSources(path))
					yield return Path.Combine(source, by);
			}
		}

		public static IEnumerable<string> Sources => GetSources(RootPath);

		private static string GetSourcePath(string source)
		{
			return Path.Combine(RootPath, source);
		}

		/// <summary>
		/// Формирует новое имя лог-файла и строителя лога этого файла
		/// </summary>
		public static ILogWriter GetLogWriter(string source, string suffix = null)
		{
			var path = GetSourcePath(source);
			Directory.CreateDirectory(path);
			var datetime = DateTime.Now;
			while (true)
			{
				var filename = Path.Combine(path, LogFileName.Convert(datetime, suffix) + LogFileName.Extension);
				if (!File.Exists(filename))
					try
					{
						var result = new StreamLogWriter(filename);
						// The first entry records the name and version of the assembly that called
						// GetLogWriter.
						var name = Assembly.GetCallingAssembly().GetName();
						result.Write(LogLevel.Log, "Assembly: {0}, Version: {1}", name.Name, name.Version);
						return result;
					}
					catch (IOException)
					{
						// StreamLogWriter opens with CreateNew, so a file made elsewhere after the
						// Exists check throws; once that file exists the loop skips it and tries
						// one second later, e.g. "10-15-00" then "10-15-01", while other IO errors
						// propagate.
						if (File.Exists(filename))
							continue;
						throw;
					}
				datetime = datetime.AddSeconds(1);
			}
		}

		/// <summary>
		/// Возвращает имена файлов для указанного источника
		/// </summary>
		private static IEnumerable<LogFileName> GetLogFileNames(string source)
		{
			var path = GetSourcePath(source);
			if (!Directory.Exists(path)) yield break;
			const StringComparison comparison = StringComparison.CurrentCultureIgnoreCase;
			// Matches "stamp[ suffix].log" and names with anything after .log, such as the .gz
			// files made by Compress; names whose stem fails to parse are skipped.
			foreach (var filename in Directory.EnumerateFiles(path, LogFileName.SearchPattern + LogFileName.Extension + "*"))
			{
				var name = Path.GetFileName(filename);
				var i = name.LastIndexOf(LogFileName.Extension, comparison);
				// A file counts as compressed when anything follows .log in its name.
				if (LogFileName.Convert(name.Substring(0, i), out var datetime, out var suffix))
					yield return new LogFileName(datetime, suffix, name.Length != i + LogFileName.Extension.Length, source, filename);
			}
		}

		/// <summary>
		/// Возвращает имена файлов для указанного источника и периода
		/// </summary>
		private static IEnumerable<LogFileName> GetLogFileNames(string source, DateTime from, DateTime to)
		{
			// Newest first: files stamped at or after "to" are skipped, and the first file stamped
			// at or before "from" is still returned, since its entries can run into the period,
			// and then the scan stops. E.g. files at 08:00, 10:00 and 12:00 with a period from
			// 09:00 to 11:00 yield 10:00 and 08:00.
			foreach (var file in GetLogFileNames(source).OrderByDescending(file => file.DateTime))
			{
				if (file.DateTime >= to) continue;
				yield return file;
				if (file.DateTime <= from) break;
			}
		}

		/// <summary>
		/// Создает читателя лога для указанного файла
		/// </summary>
		private static IEnumerable<LogEntry> GetLogEntries(LogFileName logFileName)
		{
			//<< 2017-07-27 - Искусственное добавление приглашающей записи о <EOF>
			yield return new LogEntry(LogEntry.Convert(logFileName.DateTime), LogLevel.Log, string.Empty, logFileName.Path) { FileName = logFileName };
			//>>
			using (var reader = new StreamLogReader(logFileName.Path, logFileName.IsCompressed))
				foreach (var entry in reader)
				{
					// Each entry, like the leading one that carries the path as its text, is
					// tagged with its file, which Export uses to collect paths and Contains uses
					// to match the source.
					entry.FileName = logFileName;
					yield return entry;
				}
		}

		/// <summary>
		/// Создает читателя лога для указанного период из указанных источников
		/// </summary>
		private static IEnumerable<LogEntry> GetLogEntries(IEnumerable<LogFileName> logFileNames)
		{
			// All files are opened at once and merged: each step yields the current entry with the
			// smallest timestamp string, and ties go to the earlier file in the list.
			var enumerators = logFileNames.Select(file => GetLogEntries(file).GetEnumerator()).ToList();
			try
			{
			// Priming runs from the end so that RemoveAt does not shift entries not yet visited;
			// empty files drop out here.
			for (var i = enumerators.Count - 1; i >= 0; i--)
				if (!enumerators[i].MoveNext())
					enumerators.RemoveAt(i);
			var lastDateTime = default(string);
			while (enumerators.Count > 0)
			{
				var enumerator = enumerators[0];
				for (var i = 1; i < enumerators.Count; i++)
					if (string.CompareOrdinal(enumerator.Current.DateTime, enumerators[i].Current.DateTime) > 0)
						enumerator = enumerators[i];
				//<< 2017-08-29 - Диагностика перемешанных файлов
				if (string.CompareOrdinal(lastDateTime, enumerator.Current.DateTime) > 0)
					yield return new LogEntry(enumerator.Current.DateTime, LogLevel.Log, string.Empty, "Нарушение порядка следования записей");
				lastDateTime = enumerator.Current.DateTime;
				//>>
				yield return enumerator.Current;
				if (!enumerator.MoveNext())
					enumerators.Remove(enumerator);
			}
			}
			finally
			{
				// This also runs when the caller stops early, disposing the remaining per-file
				// iterators and so closing their readers.
				foreach (var e in enumerators)
					e.Dispose();
			}
		}

		#region Logs

		public static IEnumerable<LogEntry> GetLogEntries(IEnumerable<string> sources, DateTime from, DateTime to)
		{
			// The period's files from every source feed one merge, so entries of all sources come
			// out interleaved by time.
			return GetLogEntries(sources.SelectMany(source => GetLogFileNames(source, from, to), (source, file) => file));
		}

		private sealed class SourceFile<TSource, TFile>
		{
			public readonly TSource Source;
			public readonly TFile File;

			public SourceFile(TSource source, TFile file)
			{
				Source = source;
				File = file;
			}
		}

		public static IEnumerable<LogEntry> GetLastLogEntries(IEnumerable<string> sources)
		{
			// Only the newest file of each source is read, and sources without files are dropped.
			return GetLogEntries(sources
				.Select(source => new SourceFile<string, LogFileName>(source, GetLogFileNames(source).OrderByDescending(file => file.DateTime).FirstOrDefault()))
				.Where(f => f.File != null)
				.Select(f => f.File));
		}

		public static IEnumerable<LogEntry> GetLogEntries(IEnumerable<string> sources, string suffix)
		{
			// The suffix must match exactly; a null suffix selects files whose names carry none.
			return GetLogEntries(sources.SelectMany(source => GetLogFileNames(source).Where(file => file.Suffix == suffix), (source, file) => file));
		}

		/// <summary>
		/// Сжимает файл
		/// </summary>
		private static void Compress(string filename, bool delete = true)
		{
			// Missing files are ignored. FileShare.None makes the open fail while another handle,
			// such as a StreamLogWriter's, still holds the file, so active logs stay uncompressed.
			if (!File.Exists(filename)) return;
			using (var fileStream = new FileStream(filename, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
			{
				if (fileStream.Length > 0)
					using (var gzFileStream = new FileStream(filename + @".gz", FileMode.Create, FileAccess.Write, FileShare.None))
					using (var gzStream = new GZipStream(gzFileStream, CompressionMode.Compress))
						fileStream.CopyTo(gzStream, 8192);
				if (delete) fileStream.SetLength(0);
			}
			if (delete) File.Delete(filename);
		}

		/// <summary>
		/// Удаляет журнальные файлы, которые старее, чем указанное сколько дней назад
		/// Сжимает оставшиеся несжатые журнальные файлы
		/// </summary>
		private static void Sweep(string source, int daysToKeep)
		{
			// A daysToKeep of zero or less keeps every file; otherwise any file, compressed or
			// not, last written before now minus that many days is deleted, e.g. 7 removes files
			// older than a week.
			if (daysToKeep > 0)
			{
				var datetime = DateTime.Now;
				var limit = datetime.AddDays(-daysToKeep);
				var filenames = GetLogFileNames(source).Where(file => File.GetLastWriteTime(file.Path) < limit);
				foreach (var filename in filenames)
					try
					{
						File.Delete(filename.Path);
					}
					catch
					{
						// ignored
					}
			}
			// This runs after the deletions, so only kept files are gzipped; a failure on one
			// file, such as one still open, skips only that file.
			foreach (var file in GetLogFileNames(source).Where(file => !file.IsCompressed))
				try
				{
					Compress(file.Path);
				}
				catch
				{
					// ignored
				}
			try
			{
				// The delete is not recursive, so it succeeds only when the folder is now empty.
				Directory.Delete(GetSourcePath(source));
			}
			catch
			{
				// ignored
			}
		}

		/// <summary>
		/// Удаляет журнальные файлы, которые старее, чем указанное сколько дней назад
		/// Сжимает оставшиеся несжатые журнальные файлы
		/// Удаляет пустые подкаталоги
		/// </summary>
		public static void Sweep(string source, bool resursive, int daysToKeep = 0)
		{
			// E.g. for source A with subfolders B and B\C, the order is A\B\C, A\B, then A, so
			// each folder is tried for removal after its children.
			if (resursive)
				//Перебираем подкатлоги в обратном порядке, для того чтобы сначала обработать подробности
				foreach (var subSource in GetSources(GetSourcePath(source)).Reverse())
					Sweep(Path.Combine(source, subSource), daysToKeep);
			Sweep(source, daysToKeep);
		}

		#endregion

		#region Export/Import

		/// <summary>
		/// Создает пакет со списком файлов
		/// </summary>
		private static void Export(IEnumerable<string> filenames, string filename)
		{
			using (var fileStream = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
			using (var package = Package.Open(fileStream, FileMode.Create))
				package.AddFiles(RootPath, filenames);
		}

		/// <summary>
		/// Создает пакет со списком файлов
		/// </summary>
		public static void Export(IEnumerable<LogEntry> logEntries, string filename)
		{
			// Packs each distinct file behind the entries; marker entries carry no file, and
			// nothing is written when no entry has one.
			var filenames = logEntries.Where(entry => entry.FileName != null)
				.Where(entry => !string.IsNullOrEmpty(entry.FileName.Path))
				.Select(entry => entry.FileName.Path)
				.Distinct()
				.ToArray();
			if (filenames.Any()) Export(filenames, filename);
		}

		/// <summary>
		/// Создает пакет (OpenPackaging) со списком файлов с суффиксом suffix
		/// </summary>
		public static void Export(string suffix, string filename)
		{
			var filenames = Sources
				.SelectMany(source => GetLogFileNames(source).Where(f => f.Suffix == suffix).Select(f => f.Path))
				.ToArray();
			if (filenames.Any()) Export(filenames, filename);
		}

		/// <summary>
		/// Распаковывает пакетный файл в подкаталог Import каталога логов
		/// </summary>
		public static void Import(string filename, bool clear = true, string source = "Import")
		{
			// Only the last name in source, without its extension, is kept, e.g. "Backup.zip"
			// imports into RootPath\Backup.
			var path = GetSourcePath(Path.GetFileNameWithoutExtension(source));
			// With clear set, earlier imports into the same folder are removed first; otherwise
			// files of the same name are overwritten.
			if (clear && Directory.Exists(path)) Directory.Delete(path, true);
			using (var fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			using (var package = Package.Open(fileStream))
				package.ExtractFiles(path);
		}

		#endregion
	}
}
