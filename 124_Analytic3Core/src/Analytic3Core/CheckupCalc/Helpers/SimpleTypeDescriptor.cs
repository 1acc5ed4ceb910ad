/*
 * Builds a read-only, display-oriented view of an object for property-grid style consumers.
 * TypePresenter lists the source's browsable properties, skipping nulls, wrapping class-typed
 * values in nested presenters, turning enums into their converter text and capturing other values
 * as they are when GetProperties runs. The descriptor classes hold that captured value and ignore
 * the component passed to them, so later changes to the source are seen only after GetProperties
 * is called again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Analytic3Core.CheckupCalc.Helpers
{
    internal static class EnumExtension
    {
        public static string ConvertToString(this Enum source)
        {
            // The text comes from whatever TypeConverter is registered for the enum, such as a
            // resource-based one, so it can differ from ToString.
            var converter = TypeDescriptor.GetConverter(source);
            return converter.ConvertToString(source);
        }
    }

    internal static class TypePresenterHelper
    {
        public static TypePresenter ToTypePresenter(this object source)
        {
            return new TypePresenter(source);
        }
    }

    /// <summary>
    /// Descriptor for a value captured at construction; ComponentType and PropertyType both report
    /// that value's runtime type, and writes do nothing.
    /// </summary>
    internal class SimplePropertyDescriptor : PropertyDescriptor
    {
        private readonly object _source;
        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override void ResetValue(object component)
        {
        }

        public override void SetValue(object component, object value)
        {
        }

        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }

        public override bool IsReadOnly { get { return true; } }
        
        public override Type ComponentType
        {
            get { return _source.GetType(); }
        }

        public override Type PropertyType
        {
            get { return _source.GetType(); }
        }

        public override object GetValue(object component)
        {
            return _source;
        }

        public SimplePropertyDescriptor(string name, object source) : base(name, null)
        {
            _source = source;
        }

    }

    class EnumPropertyDescriptor : PropertyDescriptor
    {
        private readonly Enum _source;
        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override void ResetValue(object component)
        {
        }

        public override void SetValue(object component, object value)
        {
        }

        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }

        public override bool IsReadOnly { get { return true; } }

        public override Type ComponentType
        {
            get { return typeof(string); }
        }

        public override Type PropertyType
        {
            get { return typeof(string); }
        }

        /// <summary>
        /// The text is recomputed on each read from the stored enum, so it reflects the converter's
        /// current output without rebuilding the descriptor.
        /// </summary>
        public override object GetValue(object component)
        {
            return TypeDescriptor.GetConverter(_source).ConvertToString(_source);
        }

        public EnumPropertyDescriptor(string name, Enum source)
            : base(name, null)
        {
            _source = source;
        }
    }

    class TypePresenter : CustomTypeDescriptor
    {
        private readonly object _source;

        internal TypePresenter(object source)
        {
            // A null source is rejected up front because GetProperties needs a concrete object to
            // reflect over.
            if (source == null)
            {
                throw new ArgumentNullException();
            }

            _source = source;
        }

        public override PropertyDescriptorCollection GetProperties()
        {
            return GetProperties(null);
        }

        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            var list = new List<PropertyDescriptor>();
            // The filter is always Browsable(true); the attributes argument passed in is not
            // applied.
            var properties = TypeDescriptor.GetProperties(_source, new[] {new BrowsableAttribute(true)}).Cast<PropertyDescriptor>();
            foreach (var property in properties)
            {
                var val = property.GetValue(_source);
                if (val == null)
                {
                    continue;
                }

                // A class-typed value is listed once, wrapped in a nested TypePresenter.
                if (val.GetType().IsClass && !(val is string))
                {
                    // The nested presenter is only constructed here; its own properties are read
                    // when a consumer asks for them, so a reference back to a parent does not
                    // recurse during this loop.
                    list.Add(new SimplePropertyDescriptor(property.Name, new TypePresenter(val)));
                    continue;
                }

                var enumVal = val as Enum;
                if (enumVal != null)
                {
                    list.Add(new EnumPropertyDescriptor(property.Name, enumVal));
                }
                else
                {
                    list.Add(new SimplePropertyDescriptor(property.Name, property.GetValue(_source)));
                }
            }

            // The collection is created read-only, so consumers cannot add or remove descriptors.
            return new PropertyDescriptorCollection(list.ToArray(), true);
        }
    }
}
