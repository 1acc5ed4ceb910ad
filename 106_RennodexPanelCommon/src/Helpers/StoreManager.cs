using System;

namespace Rennodex.Panel.Common.Helpers
{
    /// <summary>
    /// Saving of settings in two steps: NeedStoreSettings asks every holder to put its state into
    /// the settings or profile it keeps, then SettingsStored asks the profile keeper to write them.
    /// The argument says what to write: true for the active profile, a profile for that profile.
    /// </summary>
    public static class StoreManager
    {
        public static event Action<object> NeedStoreSettings;

        public static event Action<object> SettingsStored;

        public static void StoreSettings(object sender, object arg)
        {
            NeedStoreSettings?.Invoke(arg);
            SettingsStored?.Invoke(arg);
        }
    }
}
