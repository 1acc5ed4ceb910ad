/*
 * Treats the instrument as ready whenever the scheduler is idle. While the scheduler is busy, it
 * is ready only when the instrument reports per-channel stages and the start channel is Ready.
 */
using System.Diagnostics;
using Rennodex.Panel.Analysing;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Primitives;

namespace Rennodex.Panel.Diagnostics;

public class AnalysisNotRunningParam : InstrumentNotReadyParam
{
    public override string Name => "Анализ не выполняется при запущенном планировщике";
    public override string Id => "AnalysisNotRunningParam";

    public override void Dispose ()
    {
    }

    protected override string ReadyState => "analysisRunning";

    protected override bool IsReady ( IInstrument instrument, IScheduler scheduler )
    {
        if ( !scheduler.IsBusy )
            return true;

        // An instrument without per-channel stages cannot be checked while the scheduler runs, so
        // it counts as not ready.
        if ( instrument is not IInstrument2 multiple )
            return false;

        return multiple.Stage[StartChannel] == InstrumentStage.Ready;
    }

    private readonly Stopwatch _stopwatch = new Stopwatch();
}
