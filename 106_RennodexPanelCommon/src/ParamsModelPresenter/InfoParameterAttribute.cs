using System;

namespace Rennodex.Panel.Common.ParamsModelPresenter
{
    /// <summary>
    /// A value the device reports about itself (model, version): served as the param's allowable
    /// value, as on the emulator side.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class InfoParameterAttribute : AllowableParameterAttribute
    {
    }
}
