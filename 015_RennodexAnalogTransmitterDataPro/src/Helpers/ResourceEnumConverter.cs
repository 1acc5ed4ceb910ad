/*
 * Turns enum values into display strings by looking up a resource keyed by enum type and member
 * name, and falls back to the standard enum conversion when no such text exists.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Rennodex.AnalogTransmitter.DataProvider.Helpers
{
    internal class ResourceEnumConverter : EnumConverter
    {
        public ResourceEnumConverter(Type type) : base(type) { }

        /// <summary>
        /// Конвертер для перевода по ресурсам. 
        /// Если не получилось перевести, то перевод будет по флагу Description.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            string result = string.Empty;
            if (value is Enum && destinationType == typeof(string))
            {
                // The key joins the type name and the member name with an underscore, so
                // ComponentProviderSource.Group looks up "ComponentProviderSource_Group" for the
                // given culture.
                result = Properties.Resources.ResourceManager.GetString(string.Format("{0}_{1}", value.GetType().Name, value), culture);
            }

            // A missing or empty resource, or a request that is not enum-to-string, leaves result
            // empty and goes to the base conversion.
            if (!string.IsNullOrEmpty(result))
            {
                return result;
            }
            else
            {
                return base.ConvertTo(context, culture, value, destinationType);
            }
            
        }       
    }
}
