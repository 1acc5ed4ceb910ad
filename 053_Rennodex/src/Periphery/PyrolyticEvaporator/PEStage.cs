/*
 * Stage that PEDevice.Execute accepts, carrying the settings it reads; nothing in this class ever
 * sets Status.
 */
using Rennodex.Periphery.PyrolyticEvaporator.Properties;
using Rennodex.Panel.Peripheral.Common;

namespace Rennodex.Periphery.PyrolyticEvaporator
{
    internal class PEStage : IPanelStage
    {
        public PESettings Settings { get; private set; }

        public PEStage(PESettings settings)
        {
            Settings = settings;
        }

        public string Name => Resources.Analysis;

        public string Status { get; private set; }

        public string StageId => "Rennodex.Periphery.PyrolyticEvaporator_Analysis";
    }
}
