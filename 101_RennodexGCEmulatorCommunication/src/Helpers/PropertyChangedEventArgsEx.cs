using System.ComponentModel;

namespace Rennodex.GCEmulator.Communication.Helpers
{
    /// <summary>
    /// Property changed event arguments.
    /// Holds old and new property values.
    /// </summary>
    public class PropertyChangedEventArgsEx : PropertyChangedEventArgs
    {
        /// <summary>
        /// Gets property old value.
        /// </summary>
        public object OldValue
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets property new value.
        /// </summary>
        public object NewValue
        {
            get;
            private set;
        }

        /// <summary>
        /// Creates instance of PropertyChangedEventArgsEx.
        /// </summary>
        /// <param name="property">Property name.</param>
        /// <param name="oldValue">Property old value.</param>
        /// <param name="newValue">Property new value.</param>
        public PropertyChangedEventArgsEx(string property, object oldValue, object newValue)
            : base(property)
        {
            // EndInit raises these args with a null property name, meaning all properties;
            // OldValue and NewValue are then whatever was passed to BeginInit and EndInit, null by
            // default.
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }
    }
}
