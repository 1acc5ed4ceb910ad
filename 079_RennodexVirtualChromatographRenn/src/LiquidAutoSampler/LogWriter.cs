/*
 * Writes timestamped lines to two daily log files under the common application data folder: one
 * for communication, and one shared by service and plugin work. Constructing an instance creates
 * the folder, deletes files older than a week and creates the day's files with a header; Logger
 * then appends entries.
 */
using System;
using System.IO;

namespace Rennodex.VirtualChromatograph.Rennodex.LiquidAutoSampler
{
    public enum SamplerLogFileType
    {
        Communication,
        ServiceWork,
        PluginWork
    }

    public enum SamplerLogType
    {
        Error, Warning, Info
    }

    public class LogWriter
    {
        static readonly string LogPath = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Rennodex", "Logs", "LiquidChromatograph.LAS");
        /// <summary>
        /// Both file names hold the date taken at construction, so an instance keeps writing to the
        /// files of the day it was created.
        /// </summary>
        readonly string todayCommunicationLogFilePath = Path.Combine(LogPath, "LiquidAutosampler_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log");
        string todayWorkLogFilePath = Path.Combine(LogPath, "LAS_Service_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log");
        public LogWriter()
        {
            LogFileManager();
        }

        /// <summary>
        /// Directory creation is outside the try, so a failure there propagates, while errors
        /// during cleanup or file creation are ignored. The cutoff is midnight seven days back:
        /// with Today as day D, a file last written on D-8 at 23:00 is deleted and one written on
        /// D-7 at 01:00 is kept.
        /// </summary>
        public void LogFileManager()
        {
            if (!Directory.Exists(LogPath))
                Directory.CreateDirectory(LogPath);

            DateTime now = DateTime.Today;
            var week = now.AddDays(-7);

            try
            {
                string[] files = Directory.GetFiles(LogPath);

                foreach (string file in files)
                {
                    if (DateTime.Compare(File.GetLastWriteTime(file), week) < 0)
                        File.Delete(file);
                }

                // An existing file is left as it is, so a second instance on the same day appends
                // to it instead of writing another header.
                if (!File.Exists(todayCommunicationLogFilePath))
                {
                    using (FileStream fs = File.Create(todayCommunicationLogFilePath))
                    {
                        Byte[] title = new System.Text.UTF8Encoding(true).GetBytes("<< Automatic liquid sampler Log-file >>");
                        fs.Write(title, 0, title.Length);
                    }
                }

                if (!File.Exists(todayWorkLogFilePath))
                {
                    using (FileStream fs = File.Create(todayWorkLogFilePath))
                    {
                        Byte[] title = new System.Text.UTF8Encoding(true).GetBytes("<< Automatic liquid sampler service Log-file >>");
                        fs.Write(title, 0, title.Length);
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Communication entries go to the communication file; ServiceWork and PluginWork both go
        /// to the work file. Locking on the instance serializes writers that share it, and
        /// FileShare.Read lets readers open the file while it is appended.
        /// </summary>
        public void Logger(SamplerLogFileType fileType, string line, SamplerLogType logType)
        {
            lock (this)
            {
                // Each entry begins with CRLF, so the header and every entry stay on their own
                // lines and the file has no trailing newline.
                const string format = "\r\n[{0}] [{1}] : {2}";
                try
                {
                    if (fileType == SamplerLogFileType.Communication)
                    {
                        using (StreamWriter writer = new StreamWriter(new FileStream(todayCommunicationLogFilePath, FileMode.Append, FileAccess.Write, FileShare.Read)))
                        {
                            var now = DateTime.Now;
                            writer.Write(String.Format(format, now.ToString("dd.MM.yyyy  HH:mm:ss.fff"), logType, line));
                            writer.Flush();
                        }
                    }
                    else
                    {
                        using (StreamWriter writer = new StreamWriter(new FileStream(todayWorkLogFilePath, FileMode.Append, FileAccess.Write, FileShare.Read)))
                        {
                            var now = DateTime.Now;
                            writer.Write(String.Format(format, now.ToString("dd.MM.yyyy  HH:mm:ss.fff"), logType, line));
                            writer.Flush();
                        }
                    }
                }
                catch (Exception) { }
            }
        }
    }
}
