using System;
using System.IO;
using System.Xml.Serialization;

namespace Rennodex.Msd.Communication.Helpers
{
    /// <summary>
    /// Settings of one program or instrument kept as an XML file under the data folders.
    /// </summary>
    public abstract class AppConfig
    {
        private string _path;

        [XmlIgnore]
        public string FilePath
        {
            get { return _path; }
        }

        protected AppConfig(string name, string folder, params string[] subFolders)
            : this(Path.Combine(Path.Combine(folder, Path.Combine(subFolders)), name + ".xml"))
        {
        }

        protected AppConfig(string path)
        {
            _path = path;
        }

        /// <summary>
        /// The settings saved at this config's path, or the config itself (saved there) when there are none or
        /// they can't be read.
        /// </summary>
        public static T Load<T>(T config) where T : AppConfig
        {
            try
            {
                if (File.Exists(config._path))
                {
                    using (var stream = File.OpenRead(config._path))
                    {
                        var loaded = (T)new XmlSerializer(typeof(T)).Deserialize(stream);
                        loaded._path = config._path;
                        return loaded;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Default.Error(ex);
            }
            config.RaiseOnSave();
            return config;
        }

        public void Save()
        {
            if (string.IsNullOrEmpty(_path))
            {
                return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            using (var stream = File.Create(_path))
            {
                new XmlSerializer(GetType()).Serialize(stream, this);
            }
        }

        /// <summary>
        /// Saves the settings as they are; a failure is logged, not thrown.
        /// </summary>
        public void RaiseOnSave()
        {
            try
            {
                Save();
            }
            catch (Exception ex)
            {
                Log.Default.Error(ex);
            }
        }
    }

    /// <summary>
    /// Data folders of the MSD programs. TmpRoot, when set, takes the place of the common data folder.
    /// </summary>
    public static class Analytic3DataPath
    {
        public static string TmpRoot { get; set; }

        public static string Root
        {
            get
            {
                return string.IsNullOrEmpty(TmpRoot)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Rennodex", "Analytic3")
                    : TmpRoot;
            }
        }

        public static string Instruments
        {
            get { return Path.Combine(Root, "Instruments"); }
        }

        public static string Reports
        {
            get { return Path.Combine(Root, "Reports"); }
        }
    }

    public interface ITuneInfo
    {
        string InstrumentId { get; }
        DateTime TimeStamp { get; }
        char IonizationType { get; }
        sbyte IonizationPolarity { get; }
    }
}
