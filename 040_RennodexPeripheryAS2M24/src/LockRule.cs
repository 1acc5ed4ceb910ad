/*
 * Reports a property's parameter state: an invalid configuration wins, and otherwise a state
 * function supplied by the caller is run on the stored object.
 */
using System;
using Rennodex.PeripheryPlugin.Common;
using System.Reflection;

namespace Rennodex.Periphery.AS2M24
{
    public class LockRule : PropertyRule
    {
        private Func<object, ParameterInfoStates> _infoState;
        private Func<bool> _toOldValue;
        int oldValue;
        object _obj;
        
        public LockRule(PropertyInfo info, object obj
            , Func<object, ParameterInfoStates> infoState, Func<bool> isInvalidConfig, Func<string> toolTip)
            : base(info, obj, isInvalidConfig, toolTip)
        {
            _infoState = infoState;
            // The same object goes to the base and is kept here so that Check can pass it to the
            // state function.
            _obj = obj;
        }

        public override ParameterInfoStates Check()
        {
            // When this is true, the state function is never called.
            if(IsInvalidConfig)
                return ParameterInfoStates.Invalid;
            return _infoState(_obj);
        }

        public override void Correct()
        {
        }
    }
}
