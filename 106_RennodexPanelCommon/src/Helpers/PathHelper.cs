using System;
using System.IO;
using System.Reflection;
using Rennodex.Converter.Logger;

namespace Rennodex.Panel.Common.Helpers
{
    /// <summary>
    /// Folders of the running program.
    /// </summary>
    public static class PathHelper
    {
        /// <summary>
        /// The folder the program was started from (its binaries); settings files are kept there.
        /// </summary>
        public static string GetAppFolder()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>
        /// The program's own log folder: the log root\entry assembly name, where its event log is written.
        /// </summary>
        public static string GetAppLogFolder()
        {
            return Path.Combine(EventsLogger.GetLogFolder(), Assembly.GetEntryAssembly()?.GetName().Name ?? nameof(EventsLogger));
        }
    }
}
