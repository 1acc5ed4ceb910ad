using System;
using System.Linq.Expressions;
using Rennodex.Panel.CommonPM3;

namespace Rennodex.VirtualChromatograph.Common.Helpers
{
    /// <summary>
    /// Base of the virtual chromatograph's observable objects: the panel's one
    /// (SetProperty, RaisePropertyChanged).
    /// </summary>
    [Serializable]
    public abstract class NotifyPropertyChanged : Rennodex.Panel.Common.Helpers.NotifyPropertyChanged
    {
        /// <summary>
        /// Raises PropertyChanged for the property the expression reads (() => Property).
        /// </summary>
        protected void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            RaisePropertyChanged(((MemberExpression)property.Body).Member.Name);
        }
    }

    /// <summary>
    /// A parameter of a module changed: the PM3 command that carries its new value.
    /// </summary>
    public delegate void CommandChangedEventHandler(object sender, Command command);
}
