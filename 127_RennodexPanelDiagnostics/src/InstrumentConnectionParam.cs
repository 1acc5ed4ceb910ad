using System;

#if NETCORE
using System.Diagnostics;
#endif

using Rennodex.Panel.Analysing;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.Diagnostics
{
    /// <summary>
    /// Нет связи с прибором.
    /// </summary>
    public class InstrumentConnectionParam: DiagnosticParam
    {
        public static Func<string, IInstrument> FindInstrument;

        public InstrumentConnectionParam()
        {
            GlobalFlagsManager.Instance.PropertyChanged += GlobalFlagsChanged;
            CheckState();
        }

        public override string Name => @"Нет связи с прибором";
        public override string Id => "InstrumentConnectionParam";

        public override void Dispose()
        {
            GlobalFlagsManager.Instance.PropertyChanged -= GlobalFlagsChanged;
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

        private readonly
#if NETCORE
            Stopwatch
#else
            System.Diagnostics.Stopwatch
#endif
            _instrumentStopWatch = new
#if NETCORE
                Stopwatch();
#else
                System.Diagnostics.Stopwatch();
#endif

        public override bool GetIsError(IInstrument instrument, IScheduler scheduler)
        {
            if (!String.IsNullOrEmpty(InstrumentId))
                return GetInstrumentIsError();

            if (GlobalFlagsManager.Instance.IsConnected)
                SetCurrent(null, "connected");
            else
                SetCurrent(Minutes(_stopWatch));

            return !GlobalFlagsManager.Instance.IsConnected && _stopWatch.Elapsed.TotalMinutes > Time;
        }

        private void GlobalFlagsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != @"IsConnected")
                return;
            CheckState();
        }

        private void CheckState()
        {
            if (!GlobalFlagsManager.Instance.IsConnected)
            {
                _stopWatch.Reset();
                _stopWatch.Start();
            }
            else
            {
                _stopWatch.Reset();
                _stopWatch.Stop();
            }
        }

        private bool GetInstrumentIsError()
        {
            var find = FindInstrument;
            if (find == null)
            {
                SetCurrent();
                return false;
            }

            var device = find(InstrumentId);
            if (device?.IsConnected ?? false)
            {
                _instrumentStopWatch.Reset();
                SetCurrent(null, "connected");
                return false;
            }

            if (!_instrumentStopWatch.IsRunning)
                _instrumentStopWatch.Start();
            SetCurrent(Minutes(_instrumentStopWatch));
            return _instrumentStopWatch.Elapsed.TotalMinutes > Time;
        }

        public const string InstrumentIdPropertyName = "InstrumentId";
        private string _instrumentId;

        public string InstrumentId
        {
            get => _instrumentId;
            set
            {
                if (SetProperty(ref _instrumentId, value, InstrumentIdPropertyName))
                    _instrumentStopWatch.Reset();
            }
        }

        public const string TimePropertyName = "Time";
        private double _time = 1;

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
    }
}
