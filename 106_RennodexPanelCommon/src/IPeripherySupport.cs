/*
 * Instrument that works with periphery plugins. It holds the processor, activates passive
 * periphery by plugin id, and starts a sequence for a plugin with an optional state, null by
 * default. It stops sequences per channel and reports periphery that is lost or connected.
 */
using System;
using Rennodex.Panel.Periphery.Common;

namespace Rennodex.Panel.Common
{
    public interface IPeripherySupport : IInstrument, IDisposable, IDiagnosticLogSupport
    {
        IPeripheryPluginProcessor<Param> PeripheryProcessor { get; set; }
        bool IsSequenceStarted { get; }    

        void ActivatePassivePeriphery(string pluginId);

        void StartSequence(IPeripheryPlugin plugin, string peripheryState = null);
        void StopSequence(int channel);
        bool CanStopSequenceWithoutStopAnalysis { get; }

        event Action<IPeripherySupport, IPeripheryPlugin, bool> PeripheryLost;
        event Action<IPeripherySupport, IPeripheryPlugin, string> PeripheryConnected;
    }
}
