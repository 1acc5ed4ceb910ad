/*
 * Wraps the Settings that Device.Execute reads; the stage id and display name are fixed for every
 * instance.
 */
using Rennodex.Panel.Peripheral.Common;

namespace Rennodex.Periphery.Autostart
{
    internal class Stage : IPanelStage
    {
        public Settings Settings { get; private set; }
        public Stage(Settings settings)
        {
            Settings = settings;
        }
        public string Name => Properties.Resources.AnalysisStart;
        public string Status { get; private set; }
        public string StageId => "Rennodex.Periphery.Autostart_StartAnalysis";

    }
}
