using System;
using Presenter = Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.VirtualChromatograph.Common.Attributes
{
    // The parameter marks of the virtual chromatograph's modules are the panel model's marks
    // (Alias = parameter id, else the property name); FlatParams turns them into PM3 parameters.

    /// <summary>Value the unit reports (PM3 sample).</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class MeasuredParameterAttribute : Presenter.MeasuredParameterAttribute
    {
    }

    /// <summary>Configuration value (PM3 '=').</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ConfigParameterAttribute : Presenter.ConfigParameterAttribute
    {
    }

    /// <summary>Method value (PM3 '~'): applied at the next RunMethod.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ModeParameterAttribute : Presenter.ModeParameterAttribute
    {
    }

    /// <summary>A bool flag of the parameter (PM3 '!').</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class WarningParameterAttribute : Presenter.WarningParameterAttribute
    {
    }

    /// <summary>Value the unit keeps to (PM3 '*').</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class TargetParameterAttribute : Presenter.ControlledParameterAttribute
    {
    }

    /// <summary>Allowed value (PM3 '#').</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class InfoParameterAttribute : Presenter.AllowableParameterAttribute
    {
    }

    /// <summary>Not a parameter.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IgnoreParameterAttribute : Presenter.IgnoreParameterAttribute
    {
    }
}
