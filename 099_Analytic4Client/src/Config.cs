/*
 * Holds the client settings that are serialized to config.json in the working directory.
 * LoadConfig reads that file and keeps it only when its Analytic3DataPath names an existing
 * directory. Otherwise, or if reading throws, it returns a new config that has only the given
 * default path set. The URL getters and NewDb all use the first entry of Urls and return null, or
 * false, when there is none.
 */
using System;
using System.IO;
using System.Linq;

namespace Analytic4.Client
{
    public class Config
    {
        private const string ConfigFileName = "config.json";

        public string Login { get; set; }

        //обращения к старому формату данных
        public string Analytic3DataPath { get; set; }

        /// <summary>
        /// Возможные URL для доступа к данным
        /// </summary>
        public DataUrls[] Urls { get; set; }

        /// <summary>
        /// Получить выбранный URL
        /// </summary>
        public DataUrls GetSelectedUrl()
        {
            if (this.Urls == null)
                return null;
            // The selected URL is always the first array entry, and an empty array gives null just
            // as a missing one does.
            return this.Urls.FirstOrDefault();
        }

        public string GetDbUrl()
        {
            var u = GetSelectedUrl();
            if (u == null)
                return null;
            return u.GetDbUrl();
        }

        public string GetA4Url()
        {
            var u = GetSelectedUrl();
            if (u == null)
                return null;
            return u.GetA4Url();
        }

        public string GetAuthUrl()
        {
            var u = GetSelectedUrl();
            if (u == null)
                return null;
            return u.GetAuthUrl();
        }

        public bool NewDb
        {
            get
            {
                var u = GetSelectedUrl();
                if (u == null)
                    return false;
                return u.NewDb;
            }
        }

        public string FirmwarePath { get; set; }

        public string CSharpProjectPath { get; set; }

        public string SharedProjectPath { get; set; }

        public string TarGzPath { get; set; }

        public string SelectedAnalytic3Project { get; set; }

        public string[] SelectedAnalytic3Chromatograms { get; set; }

        public string SelectedAnalytic4Project { get; set; }

        public void Save()
        {
            try
            {
                DBClient.JavaSerializer.SerializeToFile(this, ConfigFileName);
            }
            catch (System.Exception E)
            {
                // Save errors are only printed and are not rethrown, so callers cannot tell
                // whether the file was written.
                Console.WriteLine(E);
            }
        }

        private static Config Create(string defA3Path)
        {
            var cfg = new Config();
            cfg.Analytic3DataPath = defA3Path;
            return cfg;
        }

        public static Config LoadConfig(string defA3Path)
        {
            try
            {
                if (File.Exists(ConfigFileName))
                {
                    var cfg = DBClient.JavaSerializer.DeserializeFromFile<Config>(ConfigFileName);
                    // A loaded file whose data path no longer exists is discarded entirely,
                    // including its Login, Urls and selections.
                    if (Directory.Exists(cfg.Analytic3DataPath))
                        return cfg;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            // This fallback is also reached when the file is missing or deserialization throws.
            return Create(defA3Path);
        }
    }
}
