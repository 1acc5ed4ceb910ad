/*
 * Converts enum values to display text taken from the project resources, falling back to the
 * standard enum conversion.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text;

namespace Rennodex.Panel.MelsaNia.Helpers
{
    internal class ResourceEnumConverter :
    EnumConverter
    {
        public override object ConvertTo(
          ITypeDescriptorContext context,
          CultureInfo culture,
          object value,
          Type destinationType)
        {
            var resourceString = string.Empty;

            if (value is Enum &&
              destinationType == typeof(System.String))
            {
                // The key is the enum type name and value name joined by an underscore, so
                // Mode.Auto looks up Mode_Auto. A missing or empty entry, or any conversion other
                // than enum to string, falls back to EnumConverter, which gives the value name.
                resourceString = Properties.Resources.ResourceManager.GetString(
                     $"{value.GetType().Name}_{value}");
            }

            if (!string.IsNullOrEmpty(resourceString))
            {
                return resourceString;
            }
            else
            {
                return base.ConvertTo(context, culture, value, destinationType);
            }
        }

        public ResourceEnumConverter(Type type)
          : base(type)
        {
        }
    }
}
