/*
 * Turns enum values into display text looked up in the assembly resources and falls back to the
 * standard enum conversion when no text exists.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Rennodex.Periphery.Autostart.Properties;

namespace Rennodex.Periphery.Autostart.Helpers
{
    internal class ResourceEnumConverter : EnumConverter
    {
        #region CTOR

        public ResourceEnumConverter(Type type)
            : base(type)
        {
        }

        #endregion

        #region METODS

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value,
            Type destinationType)
        {
            var resourceKey = string.Empty;

            if (value is Enum && destinationType == typeof(string))
            {
                // The lookup key is the enum type name and the value joined by an underscore, e.g.
                // WorkMode.StartWaiting looks up WorkMode_StartWaiting.
                resourceKey = Resources.ResourceManager.GetString(String.Format("{0}_{1}", value.GetType().Name, value));
            }

            // A missing or empty resource string falls through to the base converter.
            if (!string.IsNullOrEmpty(resourceKey))
            {
                return resourceKey;
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        #endregion
    }
}
