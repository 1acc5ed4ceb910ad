/*
 * Markup extension that gives XAML every value of the enum type passed to its constructor.
 */
using System;
using System.Windows.Markup;

namespace Rennodex.Chromatogram.Air.Process.UI.Helpers
{
    public class EnumValuesExtension : MarkupExtension
    {
        private readonly Type _type;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Enum.GetValues throws if the stored type is not an enum.
            return Enum.GetValues(_type);
        }

        public EnumValuesExtension(Type type)
        {
            _type = type;
        }
    }
}
