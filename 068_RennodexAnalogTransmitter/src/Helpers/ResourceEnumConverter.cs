/*
 * Type converter that shows enum values as localized text. Converting to string looks up a
 * resource named Type_Value; for a MoxaType value E1212 the key is MoxaType_E1212. If that
 * resource is missing or empty, it falls back to the default enum conversion.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Rennodex.AnalogTransmitter.Helpers
{
    // ReSharper disable once CheckNamespace

    internal class ResourceEnumConverter : EnumConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            var str = string.Empty;

            if (value is Enum && destinationType == typeof(string))
            {
                str = Properties.Resources.ResourceManager.GetString(string.Format("{0}_{1}", value.GetType().Name, value));
            }

            return string.IsNullOrEmpty(str) ? base.ConvertTo(context, culture, value, destinationType) : str;
        }

        public ResourceEnumConverter(Type type) : base(type)
        {
        }

    }
}
