namespace MI_01.Calc.Calculation {
    using System.ComponentModel;

    using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;
    using Rennodex.NaturalGas.Calculations.GOST31371P7.UI.Design;

    /// <summary>
    /// Limits the temperature choices offered in a property grid to the first three enum values,
    /// given as raw numbers rather than named members.
    /// </summary>
    public class TemperatureTokenLimitedTypeConverter : TemperatureTokenTypeConverter {
        /// <summary>
        ///     Получает набор стандартных значений для исходных параметров используемого типа.
        /// </summary>
        /// <returns>
        ///     Значения для поддерживаемых типов стандартных параметров.
        /// </returns>
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) {
            TemperatureToken[] temperatureTokens =
                new TemperatureToken[3] {
                    (TemperatureToken)0,
                    (TemperatureToken)1,
                    (TemperatureToken)2
                };
            return new StandardValuesCollection(temperatureTokens);
        }
    }

    /// <summary>
    /// Offers only values 0 and 2, leaving out 1, so an editor using this converter cannot pick the
    /// middle token.
    /// </summary>
    public class TemperatureTokenLimitedTypeConverter2 : TemperatureTokenTypeConverter {
        /// <summary>
        ///     Получает набор стандартных значений для исходных параметров используемого типа.
        /// </summary>
        /// <returns>
        ///     Значения для поддерживаемых типов стандартных параметров.
        /// </returns>
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) {
            TemperatureToken[] temperatureTokens =
                new TemperatureToken[2] {
                    (TemperatureToken)0,
                    (TemperatureToken)2
                };
            return new StandardValuesCollection(temperatureTokens);
        }
    }
}
