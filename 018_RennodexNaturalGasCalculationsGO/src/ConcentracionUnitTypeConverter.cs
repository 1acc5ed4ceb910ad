/*
 * Supplies the enum converter template with the display text for concentration units, which is a
 * single milligrams-per-cubic-metre name.
 */
using Rennodex.NaturalGas.UI.Design;

namespace Rennodex.NaturalGas.Calculations.GOST_P_53367_2009
{
    public class ConcentracionUnitTypeConverter : EnumConverterTemplate<ConcentracionUnit>
    {
        protected override string[] GetItemNames()
        {
            return new[]
            {
                @"мг/м³"
            };
        }
    }
}
