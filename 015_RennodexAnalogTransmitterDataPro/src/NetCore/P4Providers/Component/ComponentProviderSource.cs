#region Using Directives

using System.ComponentModel;
using System.ComponentModel.DataAnnotations;


#endregion

namespace Rennodex.AnalogTransmitter.DataProvider.NetCore.P4Providers.Component
{
    /// <summary>
    /// Тип компонента. Компонент или группа компонентов.
    /// </summary>
    public enum ComponentProviderSource
    {
        /// <summary>
        /// A single component, or a group of components, as the value source.
        /// </summary>
        Component,
        Group
    }
}
