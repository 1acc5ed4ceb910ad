using System;

namespace Rennodex.Panel.Common.ParamsModelPresenter
{
    /// <summary>
    /// Marks a property of an instrument model as a panel parameter. The parameter id is Alias when
    /// set, else the property name. Every attribute keeps a parameterless constructor and settable
    /// properties, because dynamic model types copy them through their named properties.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public abstract class ParameterAttribute : Attribute
    {
        public string Alias { get; set; }
    }

    /// <summary>
    /// The property holds the value the user sets (Param.Assigned).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class AssignedParameterAttribute : ParameterAttribute
    {
    }

    /// <summary>
    /// The property holds the value the device reports (Param.Measured).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class MeasuredParameterAttribute : ParameterAttribute
    {
    }

    /// <summary>
    /// The property holds the value the device keeps to (Param.Controlled).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ControlledParameterAttribute : ParameterAttribute
    {
    }

    /// <summary>
    /// The property holds the allowed value (Param.AllowableValue).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class AllowableParameterAttribute : ParameterAttribute
    {
    }

    /// <summary>
    /// A bool property that flags the parameter as wrong (Param.Wrong).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class WarningParameterAttribute : ParameterAttribute
    {
    }

    /// <summary>
    /// An assigned value that belongs to the configuration (ParamCategory.Config).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ConfigParameterAttribute : ParameterAttribute
    {
    }

    /// <summary>
    /// An assigned value that belongs to the method (ParamCategory.Mode).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ModeParameterAttribute : ParameterAttribute
    {
    }

    /// <summary>
    /// The property is not listed as a parameter.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IgnoreParameterAttribute : ParameterAttribute
    {
    }
}
