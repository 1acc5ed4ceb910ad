/*
 * Writes tab-separated text for debugging. Create gives a real file only when forced or when the
 * command line has debug_tune. Otherwise it returns StreamWriter.Null, so callers can write
 * without checking first. The helpers write each value followed by a tab and end rows with a line
 * break. RetryFlush retries a failing flush a few times.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Rennodex.Msd.Communication.Helpers;

namespace Rennodex.Msd.AutoTune
{
    public static class TextWriterExtension
    {
        public static TextWriter Create(string path, bool force = false)
        {
            if (!force && !CommandLineParser.HasKey("debug_tune")) return StreamWriter.Null;
            // A path with no extension gets ".txt". A relative path is placed under the common
            // application data folder, so "peaks" becomes ...\Rennodex\Tuner\peaks.txt.
            if (!Path.HasExtension(path)) path += ".txt";
            if (!Path.IsPathRooted(path)) path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Rennodex", "Tuner", path);
            var directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory)) Directory.CreateDirectory(directory);
            // append is false, so an existing file is overwritten. Text is written in
            // Encoding.Default.
            return new StreamWriter(path, false, Encoding.Default, 4096);
        }

        public static TextWriter WriteSeparator(this TextWriter writer)
        {
            writer.Write('\t');
            return writer;
        }

        public static TextWriter WriteSeparated(this TextWriter writer, object item)
        {
            // A double that fails IsFinite becomes null and writes nothing, which leaves an empty
            // cell.
            if (item is double d && !d.IsFinite()) item = null;
            writer.Write(item);
            writer.WriteSeparator();
            return writer;
        }

        public static TextWriter WriteSeparatedLine(this TextWriter writer, IEnumerable<object> items)
        {
            // Every item, the last one included, gets a trailing tab before the line break.
            foreach (var item in items)
                writer.WriteSeparated(item);
            writer.WriteLine();
            return writer;
        }

        /// <summary>
        /// Trying call <see cref="TextWriter.Flush()"/> if there is an IOException on some connection problems
        /// </summary>
        /// <param name="writer">text writer</param>
        /// <param name="attempts">The maximum number of flush attempts</param>
        /// <exception cref="ObjectDisposedException">Occurs when write buffer have disposed.</exception>
        /// <exception cref="TimeoutException">Maximum wait timeout.</exception>
        public static TextWriter RetryFlush(this TextWriter writer, int attempts = 5)
        {
            // With 5 attempts, a failed flush waits 0, 100, 200, 300 and then 400 ms. After that a
            // TimeoutException is thrown. With zero or fewer attempts it throws at once without
            // flushing.
            for (int attempt = 0; attempt < attempts; attempt++)
                try
                {
                    writer.Flush();
                    return writer;
                }
                catch (ObjectDisposedException)
                {
                    // Rethrown at once, since a disposed writer will never flush.
                    throw;
                }
                catch
                {
                    Thread.Sleep(100 * attempt);
                }

            throw new TimeoutException();
        }
    }
}
