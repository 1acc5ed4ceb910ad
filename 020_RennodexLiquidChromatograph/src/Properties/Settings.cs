using System.Configuration;

namespace Rennodex.LiquidChromatograph.Properties
{
    /// <summary>
    /// The program's user settings (user.config).
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// True until the settings of an earlier version have been taken over.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool IsUpgradeRequired
        {
            get { return (bool)this[nameof(IsUpgradeRequired)]; }
            set { this[nameof(IsUpgradeRequired)] = value; }
        }
    }
}
