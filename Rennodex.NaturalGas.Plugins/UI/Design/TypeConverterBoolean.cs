/*
 * Maps a bool to one of two fixed strings and back; ConvertFrom recognises only those exact
 * strings and hands anything else to BooleanConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Rennodex.NaturalGas.UI.Design
{
    /// <summary>
    /// Shows a bool as "Да"/"Нет" in the property grid and the reports.
    /// </summary>
    public class TypeConverterBoolean : BooleanConverter
    {
        private const string Yes = "Да";
        private const string No = "Нет";

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is bool)
                return (bool)value ? Yes : No;
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // The match is exact and case-sensitive; e.g. a lower-case variant falls through to
            // BooleanConverter, which parses it as true/false text.
            if (value is string s && (s == Yes || s == No))
                return s == Yes;
            return base.ConvertFrom(context, culture, value);
        }
    }
}
