/*
 * Returns the plugin's strings by name from the embedded resource set, looked up in Culture; while
 * Culture is null, the ResourceManager uses the current UI culture.
 */
using System.Globalization;
using System.Resources;

namespace ZensaTia.Peripheral.Properties
{
    /// <summary>
    /// The plugin's texts (Resources.resx beside this file).
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager _resourceManager;

        /// <summary>
        /// The manager is created on first use and then reused. Its base name must match the
        /// embedded resource's name, or lookups throw MissingManifestResourceException.
        /// </summary>
        internal static ResourceManager ResourceManager =>
            _resourceManager ??= new ResourceManager("ZensaTia.Peripheral.Properties.Resources", typeof(Resources).Assembly);

        internal static CultureInfo Culture { get; set; }

        internal static string Device_FillConfig_Syringe_size => ResourceManager.GetString(nameof(Device_FillConfig_Syringe_size), Culture);

        internal static string Device_FillConfig_Sampling_depth => ResourceManager.GetString(nameof(Device_FillConfig_Sampling_depth), Culture);

        internal static string Device_FillConfig_Injection_depth => ResourceManager.GetString(nameof(Device_FillConfig_Injection_depth), Culture);

        internal static string Device_FillConfig_Solvent_depth => ResourceManager.GetString(nameof(Device_FillConfig_Solvent_depth), Culture);

        internal static string Device_FillConfig_Waste_depth => ResourceManager.GetString(nameof(Device_FillConfig_Waste_depth), Culture);

        internal static string Device_PacketReaded_Error => ResourceManager.GetString(nameof(Device_PacketReaded_Error), Culture);

        /// <summary>
        /// This is used as a format string, with the vial number as its first argument.
        /// </summary>
        internal static string NotMethodSelected => ResourceManager.GetString(nameof(NotMethodSelected), Culture);

        internal static string SamplerStage_Name => ResourceManager.GetString(nameof(SamplerStage_Name), Culture);
    }
}
