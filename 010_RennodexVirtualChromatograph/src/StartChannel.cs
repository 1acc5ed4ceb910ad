/*
 * Defines the Stage values and the StartChannel device, whose fixed Id is "H" and whose FlatParams
 * is built over this instance under that Id. Its properties notify through NotifyPropertyChanged.
 * Stage, Start, Stop, RunMethod and AnalysisTime also raise their own events. AnalysisTime passes
 * through the CorrectAnalysisTime hook before it is stored, so a subscriber can adjust the value.
 */
using System;
using Rennodex.Converter.Logger;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;
using Rennodex.VirtualChromatograph.Common.Interfaces;

namespace Rennodex.VirtualChromatograph
{
    public enum Stage
    {
        Off,
        NotReady,
        Waiting,
        Ignition,
        Ready,
        Precondition,
        Condition,
        Dfps,
        Cooling,
        Analysis
    }

    internal class StartChannel : NotifyPropertyChanged, ILcDevice
    {
        private readonly FlatParams _parameters;
        private Stage _stage;
        private double _cst;
        private int _start;
        private int _stop;
        private int _runMethod;
        public const string ID = "H";
        private double _analysisTime = 1.0;

        public StartChannel()
        {
            _parameters = new FlatParams(new[] {this}, ID);
        }

        [IgnoreParameter]
        public string Id
        {
            get { return ID; }
        }

        [IgnoreParameter]
        public string Name
        {
            get { return "Канал старта"; }
        }

        [IgnoreParameter]
        public FlatParams Parameters
        {
            get { return _parameters; }
        }

        [ModeParameter]
        public double AnalysisTime
        {
            get { return _analysisTime; }
            set
            {
                // With no subscriber the value stays unchanged; with several, a multicast Func
                // returns only the last handler's result. The corrected value is stored and
                // reported, and both notifications fire even when it equals the old value.
                var newValue = RaiseCorrectAnalysisTime(value);
                _analysisTime = newValue;
                RaisePropertyChanged("AnalysisTime");
                RaiseAnalysisTimeChanged(newValue);
            }
        }

        [MeasuredParameter]
        public Stage Stage
        {
            get { return _stage; }
            set
            {
                // Captured before SetProperty overwrites the field, so the log shows the
                // transition, for example "Stage Ready --> Analysis".
                var oldValue = _stage;
                // StageChanged and the log entry happen only when SetProperty returns true.
                if (SetProperty(ref _stage, value, "Stage"))
                {
                    RaiseStageChanged(value);
                    EventsLogger.Info(this, "Stage {0} --> {1}", oldValue, value);
                }
            }
        }

        [MeasuredParameter]
        public double CST
        {
            get { return _cst; }
            set { SetProperty(ref _cst, value, "CST"); }
        }

        [MeasuredParameter]
        public int Start
        {
            get { return _start; }
            set
            {
                // OnStart fires on every assignment, even of the current value, because
                // SetProperty's result is ignored. Stop behaves the same way.
                SetProperty(ref _start, value, "Start");
                RaiseOnStart();
            }
        }

        [MeasuredParameter]
        public int Stop
        {
            get { return _stop; }
            set
            {
                SetProperty(ref _stop, value, "Stop");
                RaiseOnStop();
            }
        }

        [MeasuredParameter]
        public int RunMethod
        {
            get { return _runMethod; }
            set
            {
                // Assigned without a change check, so each set raises both PropertyChanged and
                // OnRunMethod.
                _runMethod = value;
                RaisePropertyChanged("RunMethod");
                RaiseOnRunMethod();
            }
        }

        public event EventHandler OnStart;

        protected virtual void RaiseOnStart()
        {
            if (OnStart != null) OnStart(this, EventArgs.Empty);
        }

        public event EventHandler OnStop;

        protected virtual void RaiseOnStop()
        {
            if (OnStop != null) OnStop(this, EventArgs.Empty);
        }

        public event EventHandler OnRunMethod;

        protected virtual void RaiseOnRunMethod()
        {
            if (OnRunMethod != null) OnRunMethod(this, EventArgs.Empty);
        }

        public event Action<Stage> StageChanged;

        protected virtual void RaiseStageChanged(Stage obj)
        {
            // Copying the delegate to a local before the null check means a handler removed on
            // another thread between the check and the call cannot make the call fail.
            Action<Stage> handler = StageChanged;
            if (handler != null) handler(obj);
        }

        public event Action<double> AnalysisTimeChanged;

        protected virtual void RaiseAnalysisTimeChanged(double obj)
        {
            Action<double> handler = AnalysisTimeChanged;
            if (handler != null) handler(obj);
        }

        public event Func<double, double> CorrectAnalysisTime;

        protected virtual double RaiseCorrectAnalysisTime(double time)
        {
            Func<double, double> handler = CorrectAnalysisTime;
            return handler != null ? handler(time) : time;
        }
    }
}
