/*
 * Reports an error exactly when the running application type is PanelChromatic, ignoring the
 * instrument and scheduler, and records a matching state text.
 */
using Rennodex.Panel.Analysing;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.Diagnostics
{
    /// <summary>
    /// Панель управления не запущена.
    /// </summary>
    public class PanelNotRunningParam : DiagnosticParam
    {
        public override string Name => @"Панель управления не запущена";
        public override string Id => "PanelNotRunningParam";

        public override void Dispose()
        {
        }

        public override bool GetIsError(IInstrument instrument, IScheduler scheduler)
        {
            bool error = GlobalFlagsManager.Instance.AppType == AppType.PanelChromatic;
            string state = error ? "panelNotRunning" : "panelRunning";
            // SetCurrent is conditional on NETCORE, so in other builds this call is dropped and
            // the current state stays null.
            SetCurrent(null, state);
            return error;
        }
    }
}
