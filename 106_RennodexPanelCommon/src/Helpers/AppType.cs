namespace Rennodex.Panel.Common.Helpers
{
    /// <summary>
    /// Application kind.
    /// </summary>
    public enum AppType
    {
        Panel2,
        Panel3,
        PanelManager,
        PanelChromatic,

        // Other names callers use for this program.
        Panel = Panel3,
        RennodexPanel = Panel3
    }
}
