/*
 * Waits until the addressed parameter's measured or assigned value, per ParamType, comes within
 * 0.5 of Value, or until Interrupt is called. DoWork looks the parameter up once, and IsFinished
 * re-reads its value on each poll.
 */
using System;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Instrument.Aggregator;

namespace Rennodex.Panel.SvcOps
{
    [Serializable]
    public class WaitValueEvent : ParamDependentEvent, IInterruptibleEvent
    {
        #region Fields

        private double _value;
        private const double ComparisionTolerance = 0.5;
        private bool _isInterrupted;
        private Param _param;

        #endregion

        #region Properties

        public override string Description
        {
            get
            {
                return "WaitValueEvent_Description";
            }
        }

        #endregion

        #region Instance members

        protected override void DoWork()
        {
            _isInterrupted = false;
            var devices = Aggregator.Engine.Devices;
            // The parameter is resolved only here; if it is missing now, later polls return false
            // and only Interrupt or cancellation ends the wait.
            _param = GetParam(ParamId);
        }

        protected override bool IsFinished()
        {
            try
            {
                if (_isInterrupted)
                {
                    return true;
                }
                // A missing measured value keeps the wait going even when ParamType selects the
                // assigned value.
                if (_param == null || _param.Measured == null)
                {
                    return false;
                }

                // The bound is inclusive: with Value 100, readings from 99.5 to 100.5 finish the
                // wait, but 100.6 does not.
                return (Math.Abs(ParamValueHelper.GetValue<double>(_param, param => ParamType == ParamType.Measured ? param.Measured : param.Assigned) -
                       Value) <= ComparisionTolerance);
            }
            catch (Exception)
            {
                // A failed read counts as not yet reached, so the loop keeps polling.
                return false;
            }
        }

        public override ServiceOperationEvent CreateInstance()
        {
            return new WaitValueEvent();
        }

        #endregion

        #region IInterruptibleEvent members

        public double Value
        {
            get
            {
                return _value;
            }

            set
            {
                SetProperty(ref _value, value);
            }
        }

        public void Interrupt()
        {
            _isInterrupted = true;
        }

        #endregion
    }
}
