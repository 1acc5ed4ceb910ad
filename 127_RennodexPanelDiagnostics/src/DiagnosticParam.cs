using System;
using System.Xml.Serialization;

using Rennodex.Panel.Analysing;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Diagnostics.Helpers;

#if NETCORE
using System.Diagnostics;
#endif

namespace Rennodex.Panel.Diagnostics
{
    [XmlInclude(typeof(InstrumentConnectionParam))]
    [XmlInclude(typeof(InstrumentNotReadyParam))]
    [XmlInclude(typeof(AnalysisNotRunningParam))]
    [XmlInclude(typeof(SchedulerStoppedParam))]
    [XmlInclude(typeof(PanelNotRunningParam))]
    [XmlInclude(typeof(ChromatographParam))]
    public abstract class DiagnosticParam : NotifyPropertyChanged, IDisposable
    {
        public abstract string Name { get; }

        public abstract string Id { get; }

        public abstract void Dispose();

        public abstract bool GetIsError(IInstrument instrument, IScheduler scheduler);

        public const string BitPropertyName = "Bit";

        private Bit _bit;

        public Bit Bit
        {
            get => _bit;
            set => SetProperty(ref _bit, value, BitPropertyName);
        }

        public uint GetErrorCode(IInstrument instrument, IScheduler scheduler) =>
            !GetIsError(instrument, scheduler)
                ? 0
                : (uint)Bit;

        public const string IsErrorPropertyName = "IsError";

        private bool _isError;

        [XmlIgnore]
        public bool IsError
        {
            get => _isError;
            set => SetProperty(ref _isError, value, IsErrorPropertyName);
        }

        [XmlIgnore]
        public double? CurrentValue { get; private set; }

        [XmlIgnore]
        public string CurrentState { get; private set; }

        [XmlIgnore]
        public string CurrentText { get; private set; }

        [System.Diagnostics.Conditional("NETCORE")]
        protected void SetCurrent(double? value = null, string state = null, string text = null)
        {
            double? v = value.HasValue && !double.IsNaN(value.Value) ? value : null;
            CurrentValue = v;
            CurrentState = state;
            CurrentText = text;
        }

        protected static double Minutes(
#if NETCORE
            Stopwatch stopwatch
#else
            System.Diagnostics.Stopwatch stopwatch
#endif
        )
            => Math.Round(stopwatch.Elapsed.TotalMinutes, 1);
        public const string IsActivePropertyName = "IsActive";

        private bool _isActive = true;

        public bool IsActive
        {
            get => _isActive;
            set => SetProperty(
                ref _isActive,
                value,
                IsActivePropertyName);
        }
    }
}
