/*
 * Hands the property grid a property list sorted by category name and, inside a category, by
 * PropertyOrder value; properties without the attribute sort after those that have one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Rennodex.NaturalGas.UI.Design
{
    /// <summary>
    /// Gives the property grid the properties ordered by category, then PropertyOrder.
    /// </summary>
    public class SortableTypeConverter : TypeConverter
    {
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            // noCustomTypeDesc is true, so the properties come from the type itself rather than
            // from a custom type descriptor.
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(value, attributes, true);
            var ordered = properties.Cast<PropertyDescriptor>()
                .OrderBy(p => p.Category)
                .ThenBy(p => p.Attributes[typeof(PropertyOrderAttribute)] is PropertyOrderAttribute o ? o.Order : int.MaxValue)
                .Select(p => p.Name)
                .ToArray();
            // Sorting by the name array returns a collection in exactly that order.
            return properties.Sort(ordered);
        }
    }
}
