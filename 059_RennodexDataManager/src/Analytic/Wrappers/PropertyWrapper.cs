/*
 * Leaf node that exposes one property of its owner for reading, editing and display. Initialize
 * finds the property descriptor by name during base construction, Value reads or writes through
 * it, and VisualValue formats the current value as short text.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace Rennodex.DataManager.Analytic.Wrappers
{
    public class PropertyWrapper : WrapperBase, IPropertyWrapper
    {
        /// <summary>
        /// A 20-character string is displayed as its first 15 characters followed by "...".
        /// </summary>
        private const int MAX_VALUE_LENGTH = 15;
        private PropertyDescriptor _property;

        public PropertyWrapper(WrapperBase parent, string name, object owner) : base(parent, name, owner)
        {
        }

        [XmlIgnore]
        public bool IsReadOnly { get; set; }

        public object Value
        {
            get
            {
                var value = _property.GetValue(Owner);
                if (value == null) return null;
                // Enums come back as integers, so VisualValue shows the number, not the member
                // name.
                if (value is Enum) value = Convert.ToInt32(value);
                return value;
            }
            set
            {
                // Writes to a read-only wrapper are dropped without error.
                if (IsReadOnly) return;
                _property.SetValue(Owner, value);
            }
        }

        public string VisualValue => GetVisualValue();

        /// <summary>
        /// Runs from the WrapperBase constructor after Name and Owner are set. The name lookup
        /// ignores case and throws when the property is missing.
        /// </summary>
        protected override void Initialize(object owner)
        {
            var provider = TypeDescriptor.GetProvider(owner);
            var descriptor = provider.GetTypeDescriptor(owner);
            if (descriptor != null) _property = descriptor.GetProperties().Find(Name, true);
            if (_property == null) throw new Exception("Property can not be null");
        }

        protected virtual string GetVisualValue()
        {
            if (Value == null) return string.Empty;

            // A double such as 2.5 is shown as "2.500", using the current culture's separator.
            if (Value is double) return ((double)Value).ToString("F3");
            if (Value is string)
            {
                if (((string)Value).Length <= MAX_VALUE_LENGTH) return Value.ToString();
                return ((string)Value).Substring(0, MAX_VALUE_LENGTH) + "...";
            }

            return TypeDescriptor.GetConverter(Value).ConvertToString(Value);
        }
    }
}
