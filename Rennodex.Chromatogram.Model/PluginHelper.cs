namespace Rennodex.Chromatogram.Model
{
    /// <summary>Operations a plugin asks of the program that runs it; the program sets ActionDelegate.</summary>
    public static class PluginHelper
    {
        public enum ActionType
        {
            ShowAboutWithDongleList
        }

        /// <summary>The program's handler of the plugins' requests (action, parameter) → answer.</summary>
        public static System.Func<ActionType, object, object> ActionDelegate { get; set; }
    }
}
