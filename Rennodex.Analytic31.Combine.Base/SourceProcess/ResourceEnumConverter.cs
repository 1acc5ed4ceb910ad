/*
 * Gives an enum value the text its assembly's resource table holds for it: ConvertTo builds the
 * key, GetText looks it up, and other conversions or values with no text go to EnumConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace Rennodex.Analytic3.SourceProcess
{
    /// <summary>
    /// Shows an enum value as the text kept under "{EnumType}_{Value}" in the resources of the
    /// enum's assembly; the value's name when there is none.
    /// </summary>
    public class ResourceEnumConverter : EnumConverter
    {
        public ResourceEnumConverter(Type type) : base(type)
        {
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (value is Enum && destinationType == typeof(string))
            {
                // The key joins the enum type's name and the value's name, so PeakWeight.None
                // looks up "PeakWeight_None".
                var text = GetText(value.GetType(), string.Format("{0}_{1}", value.GetType().Name, value), culture);
                // Null or empty text falls through to the base converter, which shows the value's
                // name.
                if (!string.IsNullOrEmpty(text)) return text;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        private static string GetText(Type enumType, string key, CultureInfo culture)
        {
            var assembly = enumType.Assembly;
            try
            {
                var manager = new ResourceManager(assembly.GetName().Name + ".Properties.Resources", assembly);
                return manager.GetString(key, culture);
            }
            catch (MissingManifestResourceException)
            {
                // An assembly without that resource table yields no text, so the conversion still
                // succeeds.
                return null;
            }
        }
    }
}
