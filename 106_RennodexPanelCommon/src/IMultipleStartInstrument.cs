/*
 * Instrument with several start channels. Start, Stop and RunMethod take the channel number,
 * stages come as an array, and RunMethod returns an array of events.
 */
using System;
using System.Threading;
using Rennodex.Panel.Common.Primitives;

namespace Rennodex.Panel.Common
{
    public interface IMultipleStartInstrument : IInstrument, IDisposable, IDiagnosticLogSupport
    {
        InstrumentStage[] Stage { get; }
        event StageChangedEventHandler StageChanged;

        void Start(int startChannel);
        void Stop(int startChannel);
        ManualResetEvent[] RunMethod(int startChannel);
    }
}
