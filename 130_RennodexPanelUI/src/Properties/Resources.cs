/*
 * Serves the toolbar's localized texts. Each property reads its string by key from the assembly's
 * Resources table, through one shared ResourceManager and in the culture held by Culture.
 */
using System.Globalization;
using System.Resources;

namespace Rennodex.Panel.UI.Properties
{
    /// <summary>The texts of the toolbar controls (Resources.resx).</summary>
    public static class Resources
    {
        /// <summary>
        /// The base name and the assembly tell the manager where to find the embedded table. The
        /// manager is created once, when the class is first used.
        /// </summary>
        public static ResourceManager ResourceManager { get; } = new ResourceManager("Rennodex.Panel.UI.Properties.Resources", typeof(Resources).Assembly);

        /// <summary>
        /// While this is null, GetString falls back to the current UI culture. Because no property
        /// caches its text, a value set here applies to every later read.
        /// </summary>
        public static CultureInfo Culture { get; set; }


        public static string ModePageEx_ChangeAalysisTime => ResourceManager.GetString("ModePageEx_ChangeAalysisTime", Culture);

        public static string GlobalCommands_NavigateToConfig => ResourceManager.GetString("GlobalCommands_NavigateToConfig", Culture);

        public static string GlobalCommands_NavigateToProfiles => ResourceManager.GetString("GlobalCommands_NavigateToProfiles", Culture);

        public static string GlobalCommands_CommandHelp => ResourceManager.GetString("GlobalCommands_CommandHelp", Culture);

        public static string GlobalCommands_NavigateToMode => ResourceManager.GetString("GlobalCommands_NavigateToMode", Culture);

        public static string GlobalCommands_NavigateToPeripheryPage => ResourceManager.GetString("GlobalCommands_NavigateToPeripheryPage", Culture);

        public static string GlobalCommands_NavigateToServiceOperationsCommand => ResourceManager.GetString("GlobalCommands_NavigateToServiceOperationsCommand", Culture);

        public static string GlobalCommands_NavigateToState => ResourceManager.GetString("GlobalCommands_NavigateToState", Culture);

        public static string StartStopControl => ResourceManager.GetString("StartStopControl", Culture);
    }
}
