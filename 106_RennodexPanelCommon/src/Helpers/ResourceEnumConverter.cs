/*
 * Type converter that turns enum values into text from the program's resources, and otherwise uses
 * the standard enum conversion.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Rennodex.Panel.Common.Properties;

namespace Rennodex.Panel.Common.Helpers
{
    /// <summary>
    /// Shows enum values with their resource text, looked up as "Type_Member".
    /// </summary>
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

            // A missing or empty resource entry, a value that is not an enum, or a target type
            // other than string falls back to the base EnumConverter, which gives the member name.
            if (!string.IsNullOrEmpty(result))
            {
                return result;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
