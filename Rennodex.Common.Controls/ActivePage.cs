namespace Rennodex.Common.Controls
{
    /// <summary>The page shown in a settings window.</summary>
    public enum ActivePage
    {
    }
}
