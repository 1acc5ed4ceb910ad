/*
 * Holds one settings file entry: the path as given, a display name derived from it, and a category
 * that callers assign after construction and that TSim's settings filters match against.
 */
using System.IO;
using Rennodex.MSD.Settings.Properties;

namespace Rennodex.MSD.Settings
{
    public class SettingsFile
    {
        #region Name

        private string _name;

        public string Name
        {
            get => _name;

            private set => _name = value;
        }

        #endregion

        #region FileName

        private string _fileName;

        public string FileName
        {
            get => _fileName;

            private set => _fileName = value;
        }

        #endregion

        #region Type

        private SettingsType _type;

        public SettingsType Type
        {
            get => _type;
            set => _type = value;
        }

        #endregion

        #region SettingsFile(string fileName)

        public SettingsFile(string fileName)
        {
            FileName = fileName;
            // A path ending in "Fast.cfg" gives the name "Fast"; a null or empty path takes its
            // name from a resource string instead.
            Name = !string.IsNullOrEmpty(fileName)
                ? Path.GetFileNameWithoutExtension(fileName)
                : Resources.SettingsFile_SettingsFile_Текущая_настройка;
        }

        #endregion
    }
}
