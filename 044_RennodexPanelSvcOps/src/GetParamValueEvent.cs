/*
 * Reads one parameter's measured or assigned value, as ParamType chooses, and copies it into a
 * Variable supplied by the OnGetValues handler. DoWork stores the reading in Value. The Value
 * setter then finds the variable whose Id equals VariableId and overwrites its value. The event
 * ends right after DoWork.
 */
using System;
using Rennodex.Panel.Common.Helpers;
using System.Collections.Generic;
using System.Linq;

namespace Rennodex.Panel.SvcOps
{
    public class GetParamValueEvent : ParamDependentEvent, IVariableDependentEvent
    {
        private double _value;
        /// <summary>
        /// Default variable name until one is chosen; it is matched exactly against Variable.Id.
        /// </summary>
        private string _variableId = "GetParamValueEvent_ChangeVariable";

        #region IVariableDependentEvent members

        public string VariableId
        {
            get
            {
                return _variableId;
            }
            set
            {
                SetProperty(ref _variableId, value);
            }
        }

        public double Value
        {
            get
            {
                return _value;
            }
            set
            {
                SetProperty(ref _value, value);

                // The lookup runs on every assignment, even when SetProperty sees the same number,
                // so the variable is rewritten each time.
                var variables = RaiseOnGetValues();
                if (variables == null)
                {
                    return;
                }

                // Only the first match is written; for variables A=1 and B=2 with VariableId B, a
                // reading of 5.0 leaves A at 1 and sets B to 5.0.
                var variable = variables.FirstOrDefault(v => v.Id == VariableId);
                if (variable == null)
                {
                    return;
                }

                variable.Value = value;
            }
        }

        #endregion

        public event Func<IEnumerable<Variable>> OnGetValues;

        protected IEnumerable<Variable> RaiseOnGetValues()
        {
            var handler = OnGetValues;
            // Gives null when nobody subscribed, which the Value setter treats as nothing to
            // update.
            return handler != null ? handler() : null;
        }

        public override string Description
        {
            get
            {
                return "GetParamValueEvent_Description";
            }
        }

        protected override void DoWork()
        {
            var param = GetParam(ParamId);

            // A missing parameter leaves Value, and so the variable, at its previous number.
            if (param == null)
            {
                return;
            }

            switch (ParamType)
            {
                case ParamType.Measured:
                    Value = ParamValueHelper.GetValue<double>(param, param1 => param1.Measured);
                    break;
                case ParamType.Assigned:
                    Value = ParamValueHelper.GetValue<double>(param, param1 => param1.Assigned);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        protected override bool IsFinished()
        {
            return true;
        }

        public override ServiceOperationEvent CreateInstance()
        {
            return new GetParamValueEvent();
        }
    }
}
