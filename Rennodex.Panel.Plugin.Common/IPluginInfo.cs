namespace Rennodex.Panel.Plugin.Common
{
    /// <summary>
    /// Name of a plugin as it is shown to the user.
    /// </summary>
    public interface IPluginInfo
    {
        string Name { get; }
    }
}
