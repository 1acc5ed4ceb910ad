/*
 * Emulates an autosampler's mode parameter (id "C") and keeps it in step with an
 * "EmulatedSamplerType" parameter and a "Lost" parameter. AddParam collects these three params and
 * sets the mode's Measured code from the sampler type once both mode and type are present. A
 * change to the sampler type writes a fresh GUID to Lost and then rewrites the mode code. Each
 * change to the mode's Measured value restarts a one-second timer. When that timer fires, Confirm
 * writes "030000" to the mode and then applies the sampler-type code again.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

using Rennodex.Panel.Common.Helpers;

namespace Rennodex.GCEmulator.VirtualChromatograph
{
    class Autosampler : IDisposable
    {

        private Rennodex.Panel.Common.Param _modeParam;

        private Rennodex.Panel.Common.Param _samplerTypeParam;

        private Rennodex.Panel.Common.Param _lostParam;

        /// <summary>
        /// Built without a due time, so it stays idle until ModeParamChanged arms it.
        /// </summary>
        private readonly Timer _confirmTimer;

        private string _currentMode;

        public Autosampler()
        {

            _confirmTimer = new Timer(Confirm);

        }

        /// <summary>
        /// Runs on a timer thread. The field is copied to a local so that a concurrent RemoveParam
        /// nulling it cannot affect this call.
        /// </summary>
        private void Confirm(object state)
        {

            var mode = _modeParam;

            if (mode == null)
            {

                return;

            }

            try
            {

                // Detached so that its own writes below do not restart the timer and repeat
                // Confirm every second; the finally reattaches it even if a write throws.
                mode.PropertyChanged -= ModeParamChanged;

                try
                {

                    mode.Measured = "030000";

                    AdjustSamplerType(false);

                }
                finally
                {

                    mode.PropertyChanged += ModeParamChanged;

                }

            }
            catch (Exception ex)
            {

                // Reported instead of rethrown, because an unhandled exception on a timer thread
                // ends the process.
                Helpers.EngineGuard.Report(this, ex, "{B7A1F4C2-08D5-4E69-9C3A-6F1E2D0B8A47}");
            }

        }

        public void AddParam(Panel.Common.Param param)
        {

            switch (param.Id.ParamId)
            {

                case "C":

                    _modeParam = param;

                    param.Tag = true;

                    // The mode is seeded only when it has no value: "AS" gets "0101", "ASD" gets
                    // "010A", and any other device leaves it null.
                    if (_modeParam.Measured == null)
                    {

                        switch (param.Id.DeviceId)
                        {

                            case "AS":

                                _modeParam.Measured = "0101";

                                break;

                            case "ASD":

                                _modeParam.Measured = "010A";

                                break;

                        }
                    }

                    // Removing before adding keeps a repeated AddParam with the same param from
                    // subscribing twice.
                    _modeParam.PropertyChanged -= ModeParamChanged;
                    _modeParam.PropertyChanged += ModeParamChanged;

                    AdjustSamplerType(false);

                    break;

                case "EmulatedSamplerType":

                    _samplerTypeParam = param;

                    AdjustSamplerType(false);

                    // Any property change on the type param, not only Measured, counts as a loss.
                    _samplerTypeParam.PropertyChanged += SamplerTypeChanged;

                    break;

                case "Lost":

                    _lostParam = param;

                    break;
            }
        }

        private void SamplerTypeChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {

            AdjustSamplerType(true);

        }

        /// <summary>
        /// The sampler type maps 0→"0101", 1→"0105", 2→"0104" and 3→"010A"; any other value leaves
        /// the mode unchanged.
        /// </summary>
        private void AdjustSamplerType(bool lost)
        {

            if (_modeParam == null || _samplerTypeParam == null)
            {

                return;
            }

            if (lost)
            {

                _lostParam.Tag = true;
                _lostParam.Measured = Guid.NewGuid().ToString();
                _lostParam.Tag = false;

            }

            switch (_samplerTypeParam.GetValue<int>(p => p.Measured))
            {

                case 0:
                    _modeParam.Measured = "0101";

                    break;

                case 1:
                    _modeParam.Measured = "0105";

                    break;

                case 2:
                    _modeParam.Measured = "0104";

                    break;

                case 3:
                    _modeParam.Measured = "010A";

                    break;
            }

        }

        /// <summary>
        /// Only the mode param is detached. The method returns true whenever no mode param is held,
        /// and the engine then drops this instance.
        /// </summary>
        public bool RemoveParam(Panel.Common.Param param)
        {

            if (param == _modeParam)
            {
                _modeParam.PropertyChanged -= ModeParamChanged;
                _modeParam = null;

            }

            return _modeParam == null;

        }

        private void SubscribeModeParam(Panel.Common.Param modeParam)
        {

            modeParam.PropertyChanged += ModeParamChanged;

        }

        /// <summary>
        /// Change(1000, 0) starts a single countdown with no repeat, so rapid changes lead to one
        /// Confirm one second after the last change.
        /// </summary>
        private void ModeParamChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {

            if (e.PropertyName == nameof(Panel.Common.Param.Measured))
            {

                var args = e as PropertyChangedEventArgsEx;

                _currentMode = args.OldValue as string ?? null;
                _confirmTimer.Change(1000, 0);

            }

        }

        public void Dispose()
        {
            _confirmTimer.Dispose();
        }

    }

}
