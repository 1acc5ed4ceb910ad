namespace Rennodex.Panel.PM2.Properties
{
    /// <summary>
    /// Texts of the plugin (Resources.resx).
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager _resourceManager;

        internal static global::System.Resources.ResourceManager ResourceManager =>
            _resourceManager ??= new global::System.Resources.ResourceManager("Rennodex.Panel.PM2.Properties.Resources", typeof(Resources).Assembly);

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static string Plugin_Name => ResourceManager.GetString("Plugin_Name", Culture);

        internal static string PluginDescription => ResourceManager.GetString("PluginDescription", Culture);

        internal static string Icon => ResourceManager.GetString("Icon", Culture);
    }
}
