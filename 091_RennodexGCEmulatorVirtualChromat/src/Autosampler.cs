/*
 * Tracks the mode, sampler-type and lost params of one autosampler device and keeps the mode value
 * in step with the emulated sampler type. Any change to the mode param's Measured value starts a
 * one-second, one-shot timer. When it fires, Confirm writes a fixed value to the mode param and
 * then reapplies the mode that the sampler type selects. Params may arrive through AddParam in any
 * order, and AdjustSamplerType does nothing until both the mode and the type params are present.
 */
using System;
using System.ComponentModel;
using System.Threading;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.GCEmulator.VirtualChromatograph.Helpers;

namespace Rennodex.GCEmulator.VirtualChromatograph
{
    internal class Autosampler : IDisposable
    {
        #region Private Fields

        private Param _modeParam;
        private Param _samplerTypeParam;
        private Param _lostParam;

        /// <summary>
        /// Created with no due time, so it stays idle until ModeParamChanged calls Change; a period
        /// of 0 makes each start fire only once.
        /// </summary>
        private readonly Timer _confirmTimer;
        private string _currentMode;

        #endregion Private Fields

        #region Constructors

        public Autosampler()
        {
            _confirmTimer = new Timer(Confirm);
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Runs on a thread-pool thread when the timer fires; it returns early if the mode param
        /// was removed during the delay.
        /// </summary>
        private void Confirm(object state)
        {
            if (_modeParam == null)
            {
                return;
            }

            // The handler is detached so that the writes below do not restart the timer, and the
            // finally block attaches it again even if a write throws.
            try
            {
                _modeParam.PropertyChanged -= ModeParamChanged;
                _modeParam.Measured = "030000";
                AdjustSamplerType(false);
            }
            finally
            {
                _modeParam.PropertyChanged += ModeParamChanged;
            }
        }

        /// <summary>
        /// Routes a param by its ParamId, and ignores any other id.
        /// </summary>
        public void AddParam(Param param)
        {
            switch (param.Id.ParamId)
            {
                case "C":
                    _modeParam = param;
                    param.Tag = true;
                    // A default is set only when the mode has no value yet; device ids other than
                    // AS and ASD leave it null.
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
                    // Removing before adding keeps a single subscription when the same mode param
                    // is added again.
                    _modeParam.PropertyChanged -= ModeParamChanged;
                    _modeParam.PropertyChanged += ModeParamChanged;
                    AdjustSamplerType(false);
                    break;

                case "EmulatedSamplerType":
                    _samplerTypeParam = param;
                    AdjustSamplerType(false);
                    _samplerTypeParam.PropertyChanged += SamplerTypeChanged;
                    break;

                case "Lost":
                    _lostParam = param;
                    break;
            }
        }

        private void SamplerTypeChanged(object sender, PropertyChangedEventArgs e)
        {
            AdjustSamplerType(true);
        }

        /// <summary>
        /// Maps the type's Measured value to a mode value; for example, type 2 gives "0104", and a
        /// value outside 0–3 leaves the mode unchanged.
        /// </summary>
        private void AdjustSamplerType(bool lost)
        {
            if (_modeParam == null || _samplerTypeParam == null)
            {
                return;
            }

            // Only a sampler-type change passes true, and that writes a new GUID into the lost
            // param while its Tag is held true.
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
        /// Returns true when no mode param remains, which the engine takes as the signal to drop
        /// the whole group; removing the type or lost param does not clear those fields.
        /// </summary>
        public bool RemoveParam(Param param)
        {
            if (param == _modeParam)
            {
                _modeParam.PropertyChanged -= ModeParamChanged;
                _modeParam = null;
            }
            return _modeParam == null;
        }

        private void SubscribeModeParam(Param modeParam)
        {
            modeParam.PropertyChanged += ModeParamChanged;
        }

        private void ModeParamChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Measured")
            {
                // OldValue is read from the extended event args type that the Param raises.
                var args = e as PropertyChangedEventArgsEx;
                _currentMode = args.OldValue as string;
                // Each Measured change resets the delay, so a burst of changes leads to a single
                // Confirm one second after the last change.
                _confirmTimer.Change(1000, 0);
            }
        }

        /// <summary>
        /// Stops the timer only; the mode param subscription is not removed here.
        /// </summary>
        public void Dispose()
        {
            _confirmTimer.Dispose();
        }

        #endregion Methods
    }
}
