/*
 * Converts enum values to display text from the Resources table, keyed by the enum type name and
 * value name joined by an underscore. For example, value Open of enum State uses the key
 * State_Open; a missing or empty entry, or any other conversion, goes to the base EnumConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Rennodex.Panel.Common.Primitives.Properties;

namespace Rennodex.Panel.Common.Primitives.Helpers
{
    internal class ResourceEnumConverter : EnumConverter
    {
        public ResourceEnumConverter(Type type) : base(type)
        {
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            var result = string.Empty;
            if (value is Enum && destinationType == typeof(string))
            {
                result = Resources.ResourceManager.GetString($"{value.GetType().Name}_{value}");
            }

            if (!string.IsNullOrEmpty(result))
            {
                return result;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
