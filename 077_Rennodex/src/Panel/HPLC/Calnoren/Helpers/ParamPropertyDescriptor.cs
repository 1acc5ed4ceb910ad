/*
 * Exposes one source object's property under a merged name, passing reads and writes to the
 * original descriptor on that source. Value type, component type and read-only status are copied
 * from the original, and reset and serialization are switched off.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Rennodex.Panel.HPLC.Calnoren.Helpers
{
    public class ParamPropertyDescriptor : PropertyDescriptor
    {
        public ParamPropertyDescriptor(MemberDescriptor descr) : base(descr) { }
        public ParamPropertyDescriptor(MemberDescriptor descr, Attribute[] attrs) : base(descr, attrs) { }
        public ParamPropertyDescriptor(string name, Attribute[] attrs) : base(name, attrs) { }

        private readonly KeyValuePair<string, PropertyBundle> _prop;
        private Func<object> Getter { get; }
        private Action<object> Setter { get; }

        public ParamPropertyDescriptor(KeyValuePair<string, PropertyBundle> prop) : base(prop.Key, null)
        {
            _prop = prop;

            // Getter and setter capture the source object, so GetValue and SetValue ignore the
            // component the caller passes.
            Getter = () => prop.Value.PropertyDescriptor.GetValue(prop.Value.SourceObject);

            Setter = o => prop.Value.PropertyDescriptor.SetValue(prop.Value.SourceObject, o);

            ComponentType = prop.Value.PropertyDescriptor.ComponentType;
            // Copied once here, so a binding sees the same read-only status as the original
            // property.
            IsReadOnly = prop.Value.PropertyDescriptor.IsReadOnly;
            PropertyType = prop.Value.PropertyDescriptor.PropertyType;
        }

        /// <summary>
        /// Values can't be reset through this descriptor, and ResetValue does nothing.
        /// </summary>
        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override Type ComponentType { get; }

        public override object GetValue(object component)
        {
            return Getter();
        }

        public override bool IsReadOnly { get; }

        public override Type PropertyType { get; }

        public override void ResetValue(object component)
        { }

        public override void SetValue(object component, object value)
        {
            Setter(value);
        }

        /// <summary>
        /// Reporting false keeps designers from treating these forwarded values as needing
        /// persistence.
        /// </summary>
        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }
    }
}
