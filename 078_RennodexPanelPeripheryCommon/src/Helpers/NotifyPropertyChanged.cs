using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Rennodex.Panel.Periphery.Common.Helpers
{
    /// <summary>
    /// Base of the sample table models: raises PropertyChanged when a property value changes.
    /// </summary>
    [Serializable]
    public abstract class NotifyPropertyChanged : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// No names means all properties changed.
        /// </summary>
        protected void RaisePropertyChanged(params string[] properties)
        {
            var handler = PropertyChanged;
            if (handler == null)
            {
                return;
            }

            if (properties == null || properties.Length == 0)
            {
                handler(this, new PropertyChangedEventArgs(string.Empty));
                return;
            }

            foreach (var property in properties)
            {
                handler(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged for property and the extra names; returns
        /// false, raising nothing, when the value is equal to the current one.
        /// </summary>
        protected bool SetProperty<T>(ref T value, T newValue, [CallerMemberName] string property = null, params string[] properties)
        {
            if (Equals(value, newValue))
            {
                return false;
            }

            value = newValue;
            RaisePropertyChanged(property);
            if (properties != null && properties.Length > 0)
            {
                RaisePropertyChanged(properties);
            }

            return true;
        }
    }
}
