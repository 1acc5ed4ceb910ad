/*
 * Simulates the temperature reading of a diagnostic channel. Three parameters are attached by id:
 * "THRT" receives the readings, "THRIsoTherm" holds the temperature program, and "Channel" selects
 * which start channel the instance follows. A 500 ms timer writes Measured, Controlled and Wrong
 * on the "THRT" parameter. During an analysis, Measured follows the program at the stage time
 * received from EventBus; otherwise it holds the assigned value, and Gaussian noise is added in
 * both cases. The program is rebuilt whenever the "THRIsoTherm" parameter raises PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.GCEmulator.VirtualChromatograph.Helpers;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Timer = System.Threading.Timer;

namespace Rennodex.GCEmulator.VirtualChromatograph
{
    class Point
    {
        public double X { get; set; }
        public double Y { get; set; }
        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }
    }

    internal class DiagnosticChannel : IDisposable
    {
        /// <summary>
        /// Piecewise temperature profile built from the flat program array.
        /// </summary>
        private class Progarm
        {
            private readonly List<ProgramItem> _items = new List<ProgramItem>();

            /// <summary>
            /// Data is read in triples of temperature, hold time and rate. Each item holds its
            /// temperature for Time and then ramps to the next triple's temperature. Left..Right
            /// spans from the item's start to the moment the next temperature is reached. Example:
            /// [50, 2, 10, 100, 5, 20] gives item 0 with Left 0 and Right 2 + 50/10 = 7. Item 1
            /// gets Right 7 + 5 + 0/20 = 12, because the last item ramps to its own temperature.
            /// </summary>
            public Progarm(double[] data)
            {
                ProgramItem last = null;
                var currentTime = 0d;
                for (var i = 0; i < data.Length; i++)
                {
                    switch (i % 3)
                    {
                        case 0:
                            // Right starts at double.MaxValue, so an incomplete trailing triple
                            // leaves its item open-ended.
                            last = new ProgramItem {Temperature = data[i], Right = double.MaxValue};
                            _items.Add(last);
                            break;
                        case 1:
                            last.Time = data[i];
                            break;
                        case 2:
                            last.Speed = data[i];
                            last.Left = currentTime;
                            var nextTemp = (i + 1 < data.Length) ? data[i + 1] : last.Temperature;
                            var timeOfTemp = Math.Abs(nextTemp - last.Temperature) / last.Speed + currentTime + last.Time;
                            last.Right = timeOfTemp;
                            last.NextTemperture = nextTemp;
                            currentTime = timeOfTemp;
                            break;
                    }
                }
                // The last item's Left is moved to the end of the whole program, 12 in the example
                // above. Times past the earlier items then reach it through the Last() fallback.
                if (_items.Count > 0)
                    _items[_items.Count - 1].Left = currentTime;
            }

            class ProgramItem
            {
                public double Temperature { get; set; }
                public double NextTemperture { get; set; }
                public double Time { get; set; }
                public double Speed { get; set; }
                public double Left { get; set; }
                public double Right { get; set; }
                public ProgramItem()
                {
                    // Holds Temperature until the hold time ends, then interpolates linearly
                    // toward NextTemperture at Right. Example: item 0 above at time 3 gives 50 +
                    // (3 − 2) × 50 / 5 = 60.
                    TempByTime = d =>
                                 {
                                     if (d < Left + Time)
                                         return Temperature;
                                     var funcPoints = new[] { new Point(Left+Time, Temperature), new Point(Right, NextTemperture) };
                                     return CalcCrossPoint(funcPoints, d).Y;
                                 };
                }

                public Func<double, double> TempByTime { get; set; }
            }

            /// <summary>
            /// Evaluates the straight line through the two points at the given time. The result is
            /// not clamped, so times outside the segment extrapolate.
            /// </summary>
            private static Point CalcCrossPoint(Point[] points, double time)
            {
                var x1 = points[0].X;
                var y1 = points[0].Y;
                var x2 = points[1].X;
                var y2 = points[1].Y;
                var x3 = time;
                var y3 = (x3 - x1) * (y2 - y1) / (x2 - x1) + y1;
                return new Point(x3, y3);
            }


            public double GetCurrentTemperature(double time)
            {
                // The first item whose span contains the time wins. Times outside every span use
                // the last item.
                var item = _items.FirstOrDefault(i => i.Left <= time && i.Right >= time) ?? _items.Last();
                return item.TempByTime(time);
            }

            public double GetControlledTemperature(double time)
            {
                var item = _items.FirstOrDefault(i => i.Left <= time && i.Right >= time) ?? _items.Last();
                // Returns the step's set temperature rather than the ramped value, so during a
                // ramp it stays at the step's starting temperature.
                return item.Temperature;
            }
        }

        private Param _measuredParam;
        private Param _assignedParam;
        private readonly Timer _updateTimer;
        private readonly GaussNoise _noise = new GaussNoise(0.01);
        private Param _startChannelParam;
        private bool _isAnalysis;
        private double _currentTime;
        private Progarm _prog;

        public DiagnosticChannel()
        {
            _updateTimer = new Timer(TimerTick);
            // Fires at once and then every 500 ms on a thread-pool thread.
            _updateTimer.Change(0, 500);
            EventBus.OnEvent += OnEvent;
        }

        private void OnEvent(EventBundle bundle)
        {
            // Stage times are ignored outside an analysis. A positive StartChannel listens to its
            // own "StageTime" event, a negative one to "StageTime1", and 0 to none.
            if (!_isAnalysis)
                return;

            if (StartChannel > 0 && bundle.Name == $"StageTime{StartChannel}")
                _currentTime = (double)bundle.Value;
            else if (StartChannel < 0 && bundle.Name == "StageTime1")
                _currentTime = (double)bundle.Value;
        }

        private void TimerTick(object state)
        {
            SetMeasuredValue();
        }

        /// <summary>
        /// Returns -1 when no "Channel" parameter is attached, which makes OnEvent follow stage 1.
        /// </summary>
        public int StartChannel { get{return _startChannelParam?.GetValue<int>(p => p.Assigned) ?? -1;} }

        private double GetCurrentValue()
        {
            // Outside an analysis, the reading is the assigned value plus noise, or -10 plus noise
            // when no "THRIsoTherm" parameter is attached.
            return _isAnalysis ? GetCurrentTempaerature(_currentTime) + _noise.NextValue() : (_assignedParam?.GetValue<double>(p => p.Assigned) ?? -10) + _noise.NextValue();
        }

        private void SetMeasuredValue()
        {
            if (_measuredParam == null || _prog == null)
                return;
            _measuredParam.Measured = GetCurrentValue();
            // _prog exists only after an isothermal parameter has been added.
            _measuredParam.Controlled = _prog.GetControlledTemperature(_isAnalysis?_currentTime:0);
            // Wrong is set when the reading strays more than 0.1 from the set point, e.g. 100.2
            // against 100. During a ramp this follows from Controlled staying at the step
            // temperature while Measured moves.
            _measuredParam.Wrong = Math.Abs(_measuredParam.GetValue<double>(p => p.Measured) - _measuredParam.GetValue<double>(p => p.Controlled)) > 0.1;
        }

        private double GetCurrentTempaerature(double time)
        {
            return _prog.GetCurrentTemperature(time);
        }

        public void AddParam(Param param)
        {
            // Any other parameter id is ignored.
            switch (param.Id.ParamId)
            {
                case "THRT":
                    _measuredParam = param;
                    break;
                case "Channel":
                    _startChannelParam = param;
                    break;
                case "THRIsoTherm":
                    // A replacement "THRIsoTherm" parameter first detaches the handler from the
                    // previous one, so only the current parameter rebuilds the program.
                    if (_assignedParam != null)
                        _assignedParam.PropertyChanged -= AssignedChanged;
                    _assignedParam = param;
                    CreateProgram();
                    _assignedParam.PropertyChanged += AssignedChanged;
                    break;
            }
        }

        private void AssignedChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            CreateProgram();
        }

        private void CreateProgram()
        {
            _prog = new Progarm(_assignedParam.GetValues<double>(p => p.Assigned).ToArray());
        }

        public bool RemoveParam(Param param)
        {
            if (param == _startChannelParam)
                _startChannelParam = null;
            if (param == _assignedParam)
            {
                if (_assignedParam != null)
                    _assignedParam.PropertyChanged -= AssignedChanged;
                _assignedParam = null;
            }
            if (param == _measuredParam)
                _measuredParam = null;
            // True once none of the three tracked parameters remains, which tells the owner the
            // channel can be disposed.
            return _startChannelParam == null && _assignedParam == null && _measuredParam == null;
        }

        public void Dispose()
        {
            _updateTimer.Dispose();
        }

        public void Start()
        {
            // Without both the program and the reading parameter, the channel stays out of
            // analysis mode.
            if (_assignedParam == null || _measuredParam == null)
                return;
            _isAnalysis = true;
        }

        public void Stop()
        {
            // _currentTime keeps its last value, and readings fall back to the assigned value.
            _isAnalysis = false;
        }
    }
}
