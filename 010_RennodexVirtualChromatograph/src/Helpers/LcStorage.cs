/*
 * Loads and saves the LC configuration as XML, either at a given path or at a default file under
 * the user's ApplicationData folder. Failures are logged instead of thrown.
 */
using System;
using System.IO;
using System.Reflection;
using Rennodex.Converter.Logger;

namespace Rennodex.VirtualChromatograph.Helpers
{
    public static class LcStorage
    {
        public const string StorageExtension = ".lcc";
        public const string DefaultStorageFileName = "LC_Config.lcc";
        public const string Rennodex = "Rennodex";
        /// <summary>
        /// A missing or unreadable file gives a fresh LC instead of an exception; a null fileName
        /// selects the default path.
        /// </summary>
        public static LC LoadLc(string fileName = null)
        {
            try
            {
                var path = fileName ?? GetDefaultStoragePath();
                if (File.Exists(path))
                {
                    return new Serializer<LC>().Deserialize(path);
                }
            }
            catch (Exception exception)
            {
                EventsLogger.Current.ErrorMessage(nameof(LcStorage), exception, "{EBA97F18-71C1-431D-82F8-23BAF5AEF9A7}");
            }
            return new LC();
        }

        /// <summary>
        /// Creates the target directory first. For a root path such as C:\, GetDirectoryName
        /// returns null, and the save is skipped without logging.
        /// </summary>
        public static void SaveLc(this LC lc, string fileName = null)
        {
            try
            {
                var path = fileName ?? GetDefaultStoragePath();
                var directoryName = Path.GetDirectoryName(path);
                if (directoryName == null) return;
                Directory.CreateDirectory(directoryName);
                new Serializer<LC>().Serialize(path, lc);
            }
            catch (Exception exception)
            {
                // Errors are logged against the LC instance and then swallowed.
                EventsLogger.Current.ErrorMessage(lc, exception, "{2C5B5827-C893-45F9-87A3-5B7B6D5FCC39}");
            }
        }

        private static string GetDefaultStoragePath()
        {
            var appName = Assembly.GetExecutingAssembly().GetName().Name;
            // Per-user location: ApplicationData\Rennodex\<executing assembly name>\LC_Config.lcc.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Rennodex, appName, DefaultStorageFileName);
        }
    }
}
