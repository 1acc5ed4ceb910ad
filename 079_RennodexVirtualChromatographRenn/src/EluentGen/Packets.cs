/*
 * Runs a timed cell-current program: a list of time and current steps whose values are
 * interpolated linearly and written into ConfigPacket.I_Cell, which Device then sends. The list is
 * edited as one flat array through I_Cell. Reset returns to the first step at the start and stop
 * of an analysis, and ChangeStep receives the stage time in minutes while an analysis runs.
 */
using System;
using System.Collections.Generic;
using Rennodex.Panel.Common.Communication;
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;

namespace Rennodex.VirtualChromatograph.Rennodex.EluentGen
{
    class DeviceWrapper
    {
    }

    /// <summary>
    /// One program point: the time and the cell current reached at that time.
    /// </summary>
    class ProgramStep : global::Rennodex.GCEmulator.Communication.Helpers.NotifyPropertyChanged
    {
        private double _time;
        private double _iCell;

        public double Time
        {
            get { return _time; }
            set { SetProperty(ref _time, value, TimePropertyName); }
        }

        public double I_Cell
        {
            get { return _iCell; }
            set { SetProperty(ref _iCell, value, I_CellPropertyName); }
        }

        public string TimePropertyName = "Time";
        public string I_CellPropertyName = "I_Cell";
    }

    class ProgramManager : global::Rennodex.GCEmulator.Communication.Helpers.NotifyPropertyChanged
    {
        private readonly ConfigPacket _configPacket;
        private int _currentIndex;

        public ProgramManager(ConfigPacket configPacket)
        {
            _configPacket = configPacket;
            // Seeded with one step at time 0 using the config packet's current value; the I_Cell
            // setter also always leaves at least one step.
            _program.Add(new ProgramStep {Time = 0, I_Cell = _configPacket.I_Cell});

            configPacket.Updated += PacketUpdated;
        }

        /// <summary>
        /// Each call sets the current for the given time and then advances once that next step's
        /// time is reached, moving at most one step per call; any exception is swallowed.
        /// </summary>
        public void ChangeStep(double time)
        {
            try
            {
                if (_program.Count == 0)
                    return;

                _configPacket.I_Cell = CalcCurrentICell(Math.Round(time, 2));

                global::Rennodex.Converter.Logger.EventsLogger.Info(this, "Time = {1} Cell = {0}", _configPacket.I_Cell, Math.Round(time, 2));

                if (_currentIndex > _program.Count - 2)
                    return;

                var nextStep = _program[_currentIndex + 1];

                if (time < nextStep.Time)
                    return;

                // The current is computed before this advance, so at exactly the next step's time
                // the old segment still applies and yields that step's current.
                _currentIndex = Math.Min(_currentIndex + 1, _program.Count - 1);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Between steps (0 min, 10) and (2 min, 20) the slope is 5 and the intercept 10, so time 1
        /// gives 15; at time 0 or past the last step the step's own current is returned.
        /// </summary>
        private double CalcCurrentICell(double time)
        {
            // текущий инкремент
            var currentStep = _program[_currentIndex];

            if (Math.Abs(time) < double.Epsilon)
                return currentStep.I_Cell;

            // если следующего инкремента нет, возвращаем последний
            if (_currentIndex > _program.Count - 2)
                return currentStep.I_Cell;

            // следующин инкремент
            var nextStep = _program[_currentIndex + 1];

            // коэффициенты линейной функции
            var coeffs = CalcCoeffs(currentStep.Time, nextStep.Time, currentStep.I_Cell, nextStep.I_Cell);

            // эмулируем изменение тока
            return coeffs.Key*time + coeffs.Value;
        }

        /// <summary>
        /// Line through (t1, i1) and (t2, i2): k is the slope and b the value at time 0; equal
        /// times make the double division give infinity or NaN rather than throw.
        /// </summary>
        private KeyValuePair<double, double> CalcCoeffs(double t1, double t2, double i1, double i2)
        {
            var k = (i2 - i1)/(t2 - t1);
            var b = -(t1*i2 - t2*i1)/(t2 - t1);

            return new KeyValuePair<double, double>(k, b);
        }
        #region config

        private void PacketUpdated(object sender, EventArgs eventArgs)
        {

        }

        public string CellPropertyName = "I_Cell";

        [ModeParameter]
        public double[] I_Cell
        {
            // Flattens the steps into time and current pairs: steps (0, 10) and (2, 20) give [0,
            // 10, 2, 20].
            get
            {
                var res = new System.Collections.Generic.List<double>();

                foreach (var pr in _program)
                {
                    res.Add(pr.Time);
                    res.Add(pr.I_Cell);
                }
                return res.ToArray();
            }
            set
            {
                _program.Clear();

                // Fewer than two values keep one step at time 0 with the config packet's present
                // current.
                if (value.Length < 2)
                {
                    _program.Add(new ProgramStep {Time = 0, I_Cell = _configPacket.I_Cell});
                }
                else
                {
                    for (int i = 0; i < value.Length; i+=2)
                    {
                        // The first time is forced to 0, and an odd-length array gets current 0
                        // for its last time: [5, 10, 2, 20, 4] becomes (0, 10), (2, 20), (4, 0).
                        _program.Add(new ProgramStep
                        {
                            Time = i == 0 ? 0 : value[i],
                            I_Cell = value.Length <= i + 1 ? 0 : value[i + 1]
                        });
                    }
                }

                // The first step's current is set before the change is raised, so when Device sees
                // this as a ProgramManager change, the config packet it sends already carries it.
                _configPacket.I_Cell = _program[0].I_Cell;

                RaisePropertyChanged(CellPropertyName);
            }
        }

        private readonly System.Collections.Generic.List<ProgramStep> _program = new System.Collections.Generic.List<ProgramStep>();

        #endregion

        public void Reset()
        {
            _currentIndex = 0;

            var program = _program;

            if (program.Count == 0)
                return;

            _configPacket.I_Cell = program[0].I_Cell;
        }
    }
}
