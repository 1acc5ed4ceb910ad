namespace Rennodex.Panel.Plugin.Common
{
    /// <summary>
    /// Identifier by which a plugin manager hands the plugin out.
    /// </summary>
    public interface IPluginMetadata
    {
        string Id { get; }
    }
}
