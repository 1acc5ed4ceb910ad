/*
 * Returns the program's strings from the embedded resource set through one ResourceManager and
 * supplies the system application icon.
 */
using System.Drawing;
using System.Globalization;
using System.Resources;

namespace Rennodex.LiquidChromatograph.Properties
{
    /// <summary>
    /// The program's texts (Resources.resx). No tray icon file was shipped: LCIcon is the system's
    /// application icon.
    /// </summary>
    internal static class Resources
    {
        private static readonly ResourceManager ResourceManager =
            new ResourceManager("Rennodex.LiquidChromatograph.Properties.Resources", typeof(Resources).Assembly);

        /// <summary>
        /// While this is null, GetString uses the current UI culture.
        /// </summary>
        internal static CultureInfo Culture { get; set; }

        /// <summary>
        /// nameof keeps each resource key equal to its property name, so renaming a property also
        /// renames the key it looks up.
        /// </summary>
        internal static string Configurator_Name => ResourceManager.GetString(nameof(Configurator_Name), Culture);

        internal static string NotifyManager_NotifyManager_Запущен => ResourceManager.GetString(nameof(NotifyManager_NotifyManager_Запущен), Culture);

        internal static string NotifyManager_NotifyManager_Выход => ResourceManager.GetString(nameof(NotifyManager_NotifyManager_Выход), Culture);

        internal static Icon LCIcon => SystemIcons.Application;
    }
}
