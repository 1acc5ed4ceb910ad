using System.ComponentModel;

namespace Rennodex.AnalogTransmitter.Helpers
{
    /// <summary>   
    /// Represents property change event args with old and new value.   
    /// </summary>   
    public class ExPropertyChangedEventArgs : PropertyChangedEventArgs
    {
        /// <summary>   
        /// Initializes a new instance of the <see cref="ExPropertyChangedEventArgs"/> class.   
        /// </summary>   
        /// <param name="property">The property.</param>   
        /// <param name="oldValue">The old value.</param>   
        /// <param name="newValue">The new value.</param>   
        public ExPropertyChangedEventArgs(string property, object oldValue, object newValue) : base(property)
        {
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }
        /// <summary>   
        /// Gets the old value.   
        /// </summary>   
        /// <value>The old value.</value>   
        public object OldValue { get; private set; }

        /// <summary>   
        /// Gets the new value.   
        /// </summary>   
        /// <value>The new value.</value>   
        public object NewValue { get; private set; }
    }
}
