using System;
using System.ComponentModel;

namespace Rennodex.GCEmulator.Communication.Helpers
{
    /// <summary>
    /// Implement INotifyPropertyChanged interface and helper methods.
    /// </summary>
    [Serializable]
    public abstract class NotifyPropertyChanged : INotifyPropertyChanged, ISupportInitialize
    {
        #region INotifyPropertyChanged

        /// <summary>
        /// NonSerialized, so subscribers are not serialized along with the object.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// Raises changes notification for affected properties.
        /// Notify all properties if value is empty or not set.
        /// </summary>
        /// <param name="properties">Affected properties.</param>
        protected void RaisePropertyChanged(params string[] properties)
        {
            PropertyChanged.Raise(this, properties);
        }

        bool _isInitInProgress;
        object _initOldValue;

        /// <summary>
        /// Sets new property value and raises property changed notification.
        /// </summary>
        /// <typeparam name="T">Property type.</typeparam>
        /// <param name="value">Old field value.</param>
        /// <param name="newValue">New field value.</param>
        /// <param name="property">Affected ptoperty.</param>
        /// <param name="properties">Shadow depended properties.</param>
        /// <returns>True if property value updated otherwise false.</returns>
        protected bool SetProperty<T>(ref T value, T newValue, string property = null, params string[] properties)
        {
            // Uses object.Equals, so equal values or equal strings leave the field untouched and
            // raise nothing.
            if (Equals(value, newValue))
            {
                return false;
            }
            T oldValue = value;

            value = newValue;
            // While an init block is open, the field still changes but no notification is sent.
            // EndInit then raises a single all-properties change.
            if(!_isInitInProgress)
            {
                PropertyChanged.RaiseEx(this, oldValue, newValue, property);
                if(properties != null && properties.Length > 0)
                {
                    RaisePropertyChanged(properties);
                }
            }
            return true;
        }

        /// <summary>
        /// Blocks do not nest. A second BeginInit overwrites the stored old value, and the first
        /// EndInit ends the block.
        /// </summary>
        public void BeginInit(object oldValue = null)
        {
            _isInitInProgress = true;
            _initOldValue = oldValue;
        }

        public void EndInit(object newValue = null)
        {
            _isInitInProgress = false;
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
