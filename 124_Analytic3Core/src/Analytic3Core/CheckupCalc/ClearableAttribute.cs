/*
 * Marker attributes that attach a default value to wrapper properties, with one subclass per kind
 * of reset. WrapperBase.Clear takes one of these types and writes its default into each property
 * tagged with it.
 */
using System;

namespace Analytic3Core.CheckupCalc
{
    abstract class ClearableAttribute : Attribute
    {
        public object DefaultValue
        { get; set; }

        protected ClearableAttribute(object defaultValue)
        {
            DefaultValue = defaultValue;
        }
    }

    class NoiseClearableAttribute : ClearableAttribute
    {
        public NoiseClearableAttribute(object defaultValue)
            : base(defaultValue)
        {
        }
    }

    class CheckupClearableAttribute : ClearableAttribute
    {
        public CheckupClearableAttribute(object defaultValue)
            : base(defaultValue)
        {
        }
    }

    class SensitivityClearableAttribute : ClearableAttribute
    {
        public SensitivityClearableAttribute(object defaultValue)
            : base(defaultValue)
        {
        }
    }
}
