/*
 * An enum type converter that swaps in localized text when an enum value is turned into a string.
 * Any other conversion is left to the standard EnumConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Rennodex.Periphery.PyrolyticEvaporator.Helpers
{
    class ResourceEnumConverter : EnumConverter
    {
        public ResourceEnumConverter(Type type) : base(type) { }
        /// <summary>
        /// A resource is looked up only for an Enum value going to string. Otherwise, or when the
        /// lookup yields null or empty text, the base conversion is used.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            string resName = string.Empty;
            if (value is Enum && destinationType == typeof(string))
            {
                // The key is the enum type name and the value name joined by an underscore, so
                // PESampleType.Solid looks up PESampleType_Solid. The lookup uses the current UI
                // culture because no culture is passed.
                resName = Properties.Resources.ResourceManager.GetString(string.Format("{0}_{1}", value.GetType().Name, value));                      
            }

            return !string.IsNullOrEmpty(resName) ? resName : base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
