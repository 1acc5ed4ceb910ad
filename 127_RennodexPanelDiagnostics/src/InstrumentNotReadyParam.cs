using Rennodex.Panel.Analysing;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.Common.Helpers;

#if NETCORE
using System.Diagnostics;
#endif

namespace Rennodex.Panel.Diagnostics
{
    /// <summary>
    /// Нет выхода на этап «Готовность».
    /// </summary>
    public class InstrumentNotReadyParam : DiagnosticParam
    {
        public override string Name => @"Нет выхода на этап «Готовность»";
        public override string Id => "InstrumentNotReadyParam";

        public override void Dispose()
        {
        }

        private readonly
#if NETCORE
            Stopwatch
#else
            System.Diagnostics.Stopwatch
#endif
            _stopWatch = new
#if NETCORE
                Stopwatch();
#else
                System.Diagnostics.Stopwatch();
#endif

        public override bool GetIsError(IInstrument instrument, IScheduler scheduler)
        {
            if (GlobalFlagsManager.Instance.AppType != AppType.RennodexPanel ||
                instrument == null || scheduler == null)
            {
                SetCurrent(null);
                return false;
            }

            var vacating = IsReady(instrument, scheduler);

            if (vacating)
            {
                _stopWatch.Stop();
                _stopWatch.Reset();
            }
            else if (!_stopWatch.IsRunning)
            {
                _stopWatch.Reset();
                _stopWatch.Start();
            }

            if (vacating)
                SetCurrent(null, ReadyState);
            else
                SetCurrent(Minutes(_stopWatch));

            return _stopWatch.IsRunning && _stopWatch.Elapsed.TotalMinutes > Time && !vacating;
        }

        protected virtual string ReadyState => "ready";

        protected virtual bool IsReady(IInstrument instrument, IScheduler scheduler)
        {
            if (!scheduler.IsBusy)
                return true;

            if (!(instrument is IInstrument2 instrument2))
                return false;

            var stage = instrument2.Stage[StartChannel];
            return stage == InstrumentStage.Ready ||
                   stage == InstrumentStage.BreakOk ||
                   stage == InstrumentStage.EndBreak;
        }

        public const string TimePropertyName = "Time";
        private double _time = 15;

        public double Time
        {
            get => _time;
            set
            {
                SetProperty(
                    ref _time,
                    value,
                    TimePropertyName);
            }
        }

        public const string StartChannelPropertyName = "StartChannel";
        private int _startChannel;

        public int StartChannel
        {
            get => _startChannel;
            set
            {
                SetProperty(
                    ref _startChannel,
                    value,
                    StartChannelPropertyName);
            }
        }
    }
}
