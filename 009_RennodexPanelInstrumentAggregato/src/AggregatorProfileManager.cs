/*
 * Gives static access to the profile store kept in AggregatorProfiles under the data folder,
 * creating it lazily on first access. It saves profiles when StoreManager reports stored settings.
 * Its own Save and SaveSettings hold LockSave while writing.
 */
using System.IO;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.Panel.Instrument.Aggregator
{
    public static class AggregatorProfileManager
    {
        const string ProfilesFolderName = "AggregatorProfiles";

        public const string RemoteProfilesFolderName = "RemoteProfiles";

        public static readonly string ProfilesFolder = Path.Combine(StoragePathHelper.DataFolder, ProfilesFolderName);

        static AggregatorProfiles _profiles;

        static AggregatorProfileManager()
        {
            StoreManager.SettingsStored += SettingsStored;
        }

        static void SettingsStored(object o)
        {
            // A value of true saves only the active aggregator's profile, and when there is none,
            // Profiles.Save gets null and writes nothing. A profile object saves just that
            // profile. Any other value saves every profile.
            if (o is true)
            {
                Profiles.Save(AggregatorManager.Instance.ActiveAggregator?.Profile);
            }
            else if (o is AggregatorProfile profile)
            {
                Profiles.Save(profile);
            }
            else
            {
                Save();
            }
        }

        public static void Reset()
        {
            // The next read of Profiles builds a new store and loads it again from disk.
            _profiles = null;
        }

        public static AggregatorProfiles Profiles
        {
            get { return _profiles ?? (_profiles = new AggregatorProfiles(ProfilesFolder)); }
        }

        public static object LockSave = new object();

        /// <summary>
        /// Сохранение данных
        /// </summary>
        public static void Save()
        {
            lock (LockSave)
            {
                Profiles.SaveProfiles();
            }
        }

        public static void SaveSettings()
        {
            lock (LockSave)
            {
                Profiles.SaveSettings();
            }
        }
    }
}
