/*
 * Holds an editable, observable list of variables and does nothing when run, finishing at once.
 * VariableComparer treats two variables as equal when their Ids are equal.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.SvcOps
{
    internal class VariableComparer : IEqualityComparer<Variable>
    {
        public bool Equals(Variable x, Variable y)
        {
            return string.Equals(x.Id, y.Id);
        }

        public int GetHashCode(Variable obj)
        {
            // A null variable and a null or empty Id all hash to 0; equal Ids always give equal
            // hashes, as Equals requires.
            return obj != null && !string.IsNullOrEmpty(obj.Id) ? obj.Id.GetHashCode() : 0;
        }
    }

    [Serializable]
    public class VariablesEvent : ServiceOperationEvent, IVariablesContainerEvent
    {
        public override string Description
        {
            get
            {
                return "VariablesEvent_Description";
            }
        }

        protected override void DoWork()
        {
        }

        protected override bool IsFinished()
        {
            return true;
        }

        public override ServiceOperationEvent CreateInstance()
        {
            return new VariablesEvent();
        }

        public IEnumerable<Variable> GetVariables()
        {
            // Returns a copy, so later changes to Variables do not affect what a caller already
            // holds.
            return _variables.ToArray();
        }

        private readonly ObservableCollection<Variable> _variables = new ObservableCollection<Variable>();

        public ObservableCollection<Variable> Variables
        {
            get
            {
                return _variables;
            }
        }
    }
}
