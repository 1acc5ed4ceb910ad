using System.ComponentModel;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;
using Rennodex.NaturalGas.UI.Design;

namespace Rennodex.NaturalGas.Calculations.GOST31371P7.UI.Design
{
    /// <summary>
    /// Names of AirCorrectMode in declaration order (None, AirSeparate, NoAirSeparate).
    /// </summary>
    public class AirCorrectModeTypeConverter : EnumConverterTemplate<AirCorrectMode>
    {
        protected override string[] GetItemNames()
        {
            return new[] { "Без коррекции", "Кислород и азот разделяются", "Кислород и азот не разделяются" };
        }
    }

    /// <summary>
    /// Names of PartUnits in declaration order (Unity, Percent, mg_per_m3).
    /// </summary>
    public class PartUnitsTypeConverter : EnumConverterTemplate<PartUnits>
    {
        protected override string[] GetItemNames()
        {
            return new[] { "Доли единицы", "Проценты", "мг/м³" };
        }
    }

    /// <summary>
    /// Names of TemperatureToken in declaration order (C00, C15, C20, C25).
    /// </summary>
    public class TemperatureTokenTypeConverter : EnumConverterTemplate<TemperatureToken>
    {
        protected override string[] GetItemNames()
        {
            return new[] { "0 °C", "15 °C", "20 °C", "25 °C" };
        }

        /// <summary>
        /// The display name of a temperature.
        /// </summary>
        public static string ToString(TemperatureToken token)
        {
            return (string)new TemperatureTokenTypeConverter().ConvertTo(token, typeof(string));
        }
    }

    /// <summary>
    /// Measurement temperatures: the reference data has compressibility at 0, 15 and 20 °C only.
    /// </summary>
    public class TemperatureTokenLimitedTypeConverter : TemperatureTokenTypeConverter
    {
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(new[] { TemperatureToken.C00, TemperatureToken.C15, TemperatureToken.C20 });
        }
    }
}
