/*
 * Converts enum values to display strings by looking up the resource key "<EnumTypeName>_<value>",
 * such as Polarity_Positive. When the conversion isn't enum-to-string, or the resource is missing
 * or empty, it falls back to the standard EnumConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Rennodex.MSD.Settings.Properties;

namespace Rennodex.MSD.Settings
{
    public class ResourceEnumConverter : EnumConverter
    {
        [Localizable(false)]
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            var outValue = string.Empty;
            if(value is Enum && destinationType == typeof(String))
                outValue = Resources.ResourceManager.GetString(string.Format("{0}_{1}", value.GetType().Name, value));
            return string.IsNullOrEmpty(outValue) ? 
                base.ConvertTo(context, culture, value, destinationType) : outValue;
        }

        public ResourceEnumConverter(Type type) : base(type)
        {
        }
    }
}
