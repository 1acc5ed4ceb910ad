/*
 * Turns enum values into display text by looking up a resource string keyed by enum type and
 * value, e.g. DetectorType_Dtp for DetectorType.Dtp. For a non-enum value, a non-string target, or
 * a missing or empty resource, the standard EnumConverter result is returned.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Analytic3Core.CheckupCalc.Helpers
{
    public class ResourceEnumConverter : EnumConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            var str = string.Empty;
            if (value is Enum && destinationType == typeof (string))
            {
                str = Properties.Resources.ResourceManager.GetString(string.Format("{0}_{1}", value.GetType().Name, value));
            }

            return !string.IsNullOrEmpty(str)
                       ? str
                       : base.ConvertTo(context, culture, value, destinationType);
        }

        public ResourceEnumConverter(Type type) : base(type)
        {
        }
    }
}
