/*
 * Instrument with one start channel: a single stage, Start and Stop, and RunMethod returning one
 * ManualResetEvent to wait on.
 */
using System;
using System.Threading;
using Rennodex.Panel.Common.Primitives;

namespace Rennodex.Panel.Common
{
    public interface ISingleStartInstrument : IInstrument, IDisposable, IDiagnosticLogSupport
    {
        InstrumentStage InstrumentStage { get; }
        event StageChangedEventHandler StageChanged;

        void Start();
        void Stop();
        ManualResetEvent RunMethod();
    }
}
