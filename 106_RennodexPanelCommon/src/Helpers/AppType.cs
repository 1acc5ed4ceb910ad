namespace Rennodex.Panel.Common.Helpers
{
    /// <summary>
    /// Application kind.
    /// </summary>
    public enum AppType
    {
        Panel2,
        Panel3,
        PanelManager
    }
}
