using System.Globalization;
using System.Resources;

namespace Rennodex.Panel.MelsaNia.Properties
{
    /// <summary>
    /// The plugin's resource table (Resources.resx beside this file): the plugin icon and the enum
    /// display names (Type_Value) that ResourceEnumConverter looks up.
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager _resourceManager;

        internal static ResourceManager ResourceManager =>
            _resourceManager ??= new ResourceManager("Rennodex.Panel.MelsaNia.Properties.Resources", typeof(Resources).Assembly);

        internal static CultureInfo Culture { get; set; }

        internal static string PluginIcon => ResourceManager.GetString(nameof(PluginIcon), Culture);
    }
}
