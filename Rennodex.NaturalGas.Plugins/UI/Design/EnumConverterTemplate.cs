/*
 * Converts between values of enum T and display names for the property grid. The i-th name from
 * GetItemNames pairs with the i-th value of Enum.GetValues, which lists values sorted by their
 * numeric value, so the names must follow that order.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Rennodex.NaturalGas.UI.Design
{
    /// <summary>
    /// Shows the values of enum T under the names GetItemNames gives, in declaration order.
    /// </summary>
    public abstract class EnumConverterTemplate<T> : EnumConverter where T : struct
    {
        protected EnumConverterTemplate()
            : base(typeof(T))
        {
        }

        protected abstract string[] GetItemNames();

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // A value not defined in T gets index -1, and the array lookup then throws.
            if (destinationType == typeof(string) && value is T)
                return GetItemNames()[Array.IndexOf(Enum.GetValues(typeof(T)), value)];
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string s)
            {
                // Strings not among the names fall through to EnumConverter, which parses member
                // names.
                int i = Array.IndexOf(GetItemNames(), s);
                if (i >= 0)
                    return Enum.GetValues(typeof(T)).GetValue(i);
            }
            return base.ConvertFrom(context, culture, value);
        }
    }
}
