/*
 * Evaluates Formula over the variables supplied by OnGetValues and writes the result into the
 * addressed parameter's measured or assigned value, as ParamType selects. When the parameter is
 * found locally, only the in-memory value changes. When it is not, the value goes to an instrument
 * at that address that supports ISendParamSupport. Any exception in DoWork is logged and
 * swallowed, and the event ends right after.
 */
using System;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common;
using Rennodex.Panel.SvcOps.Helpers;
using System.Collections.Generic;
using System.Linq;

namespace Rennodex.Panel.SvcOps
{
    [Serializable]
    public class SetParamEvent: ParamDependentEvent, IVariableDependentEvent
    {
        private string _formula;

        public SetParamEvent()
        {
            // New instances target the assigned value unless ParamType is changed.
            ParamType = ParamType.Assigned;
        }

        public override string Description
        {
            get
            {
                return "SetParamEvent_Description";
            }
        }

        protected override void DoWork()
        {
            try
            {
                var param = GetParam(ParamId);
                // With no subscriber the handler gives null and ToArray throws, so the catch below
                // logs it and nothing is written.
                var variables = RaiseOnGetValues().ToArray();

                // Each variable is passed as its Id and Value, so the formula refers to variables
                // by Id.
                var result = FunctionExecutor.ExecuteFunction(Formula, variables.Select(variable => new KeyValuePair<string, double>(variable.Id, variable.Value)));

                if (param == null)
                {
                    var sendInstrument = GetInstrument<ISendParamSupport>(ParamId);
                    if (sendInstrument == null)
                    {
                        return;
                    }

                    // A temporary parameter with no ParamInfo carries the value to the instrument.
                    param = new Param(ParamId.DeviceId, ParamId.DeviceNumber, ParamId.ParamId, (ParamInfo)null, sendInstrument);

                    // Measured values are sent once and assigned values twice, each call with its
                    // own fixed code.
                    switch (ParamType)
                    {
                        case ParamType.Measured:
                            param.Measured = result;
                            sendInstrument.SendParam(param, () => 0);
                            break;
                        case ParamType.Assigned:
                            param.Assigned = result;
                            sendInstrument.SendParam(param, () => 61);
                            sendInstrument.SendParam(param, () => 126);
                            break;
                    }

                    return;
                }

                // This check comes after the send branch, so an empty Formula only stops writes to
                // a parameter found locally.
                if (string.IsNullOrEmpty(Formula))
                {
                    return;
                }

                switch (ParamType)
                {
                    case ParamType.Measured:
                        param.Measured = result;
                        break;
                    case ParamType.Assigned:
                        param.Assigned = result;
                        break;
                }
            }
            catch (Exception ex)
            {
                EventsLogger.Error(this, ex, "{2C8C22A3-91E3-4116-8221-AFFACDB78EFE}");
            }
        }

        protected override bool IsFinished()
        {
            return true;
        }

        public override ServiceOperationEvent CreateInstance()
        {
            return new SetParamEvent();
        }

        #region IVariableDependentEvent members

        public string Formula
        {
            get
            {
                return _formula;
            }
            set
            {
                SetProperty(ref _formula, value);
            }
        }

        public event Func<IEnumerable<Variable>> OnGetValues;

        protected IEnumerable<Variable> RaiseOnGetValues()
        {
            var handler = OnGetValues;
            return handler != null ? handler() : null;
        }

        #endregion
    }
}
