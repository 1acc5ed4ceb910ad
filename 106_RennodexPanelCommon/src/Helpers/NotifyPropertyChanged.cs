using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace Rennodex.Panel.Common.Helpers
{
    /// <summary>
    /// Base of the panel's observable objects. The event field is not serialized, so deserialized
    /// objects start with no subscribers.
    /// </summary>
    [Serializable, XmlType("PanelNotifyPropertyChanged")]
    public abstract class NotifyPropertyChanged : INotifyPropertyChanged, ISupportInitialize
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// No names means all properties changed.
        /// </summary>
        protected void RaisePropertyChanged(params string[] properties)
        {
            PropertyChanged.Raise(this, properties);
        }

        protected void RaisePropertyChangedEx(object oldValue, object newValue, string property = null)
        {
            PropertyChanged.RaiseEx(this, oldValue, newValue, property);
        }

        [NonSerialized]
        bool _isInitInProgress;

        [NonSerialized]
        object _initOldValue;

        /// <summary>
        /// Returns true only when the value differs; during BeginInit the value changes silently
        /// and EndInit raises one combined notification. The property name defaults to the caller.
        /// </summary>
        protected bool SetProperty<T>(ref T value, T newValue, [CallerMemberName] string property = null, params string[] properties)
        {
            if (Equals(value, newValue))
            {
                return false;
            }
            var oldValue = value;
            value = newValue;
            if (!_isInitInProgress)
            {
                // Sends PropertyChangedEventArgsEx carrying old and new values, then any extra
                // dependent names as plain notifications.
                PropertyChanged.RaiseEx(this, oldValue, newValue, property);
                if (properties != null && properties.Length > 0)
                {
                    RaisePropertyChanged(properties);
                }
            }
            return true;
        }

        public void BeginInit(object oldValue = null)
        {
            _isInitInProgress = true;
            _initOldValue = oldValue;
        }

        public void EndInit(object newValue = null)
        {
            _isInitInProgress = false;
            // Raised with a null property name, so listeners treat it as every property changed.
            PropertyChanged.RaiseEx(this, _initOldValue, newValue);
        }

        void ISupportInitialize.BeginInit()
        {
            BeginInit();
        }

        void ISupportInitialize.EndInit()
        {
            EndInit();
        }
    }
}
