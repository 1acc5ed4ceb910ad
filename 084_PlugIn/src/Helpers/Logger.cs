using System;
using System.IO;

namespace PlugIn.Helpers
{
    /// <summary>
    /// Error log of Energetic3 and its plug-ins: each exception is appended with its time to
    /// Log.txt beside the database (%ProgramData%\Rennodex\Energetic 3).
    /// </summary>
    public static class Logger
    {
        private static readonly object Sync = new object();

        public static string LogPath
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "Rennodex", "Energetic 3", "Log.txt");
            }
        }

        public static void Write(Exception exception)
        {
            if (exception == null) return;
            try
            {
                lock (Sync)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogPath));
                    File.AppendAllText(LogPath, DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + " " + exception + Environment.NewLine);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}
