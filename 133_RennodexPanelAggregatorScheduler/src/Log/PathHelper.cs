/*
 * Builds log file paths under the data folder's Logs directory, in a subfolder named after this
 * assembly. Each writer gets one file, named by its start time to the second.
 */
using System;
using System.IO;
using System.Reflection;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Instrument.Aggregator;

namespace Rennodex.Panel.Aggregator.Scheduler.Log
{
    internal static class PathHelper
    {
        private static string _logFolder;
        internal const string LogFileExtension = ".schlog";
        private const string FileDateFormat = "yyyy-MM-dd HH-mm-ss";
        private const string LogFolderName = "Logs";

        /// <summary>
        /// The folder is computed once and cached in a static field for all later calls.
        /// </summary>
        public static string GetLogFolder()
        {
            if (!string.IsNullOrEmpty(_logFolder))
            {
                return _logFolder;
            }
            string assemblyName = Assembly.GetAssembly(typeof(SchedulerLogWriter)).GetName().Name;
            _logFolder = System.IO.Path.Combine(StoragePathHelper.DataFolder, LogFolderName, assemblyName);
            return _logFolder;
        }

        /// <summary>
        /// Starts from the current local time and steps forward one second while a file with that
        /// name exists, so two writers started in the same second get names one second apart.
        /// </summary>
        public static string GetNewLogFileName(string subFolderName)
        {
            DateTime now = DateTime.Now;
            string filename;
            while (File.Exists(filename = DesignFileName(subFolderName, now)))
            {
                now = now.AddSeconds(1);
            }
            return filename;
        }

        private static string DesignFileName(string folder, DateTime dateTime)
        {
            return System.IO.Path.Combine(GetLogFolder(), folder, dateTime.ToString(FileDateFormat) + LogFileExtension);
        }
    }
}
