/*
 * Supplies the display texts shown in the settings grid for the outlier-check rule and for the
 * measurement type. Each converter returns its names as an array from GetItemNames, and the
 * MeasureType names follow that enum's order: Equally, then Nonequally.
 */
using Rennodex.NaturalGas.Calculations.GOST31371P1_2;
using Rennodex.NaturalGas.Calculations.GOST31371P7;
using Rennodex.NaturalGas.Calculations.GOST31371P7.UI.Presenters;
using Rennodex.NaturalGas.UI.Design;
using System.Windows.Forms.Design;
using Rennodex.NaturalGas.Calculations.GOST31371P7.UI.Design;

namespace Rennodex.NaturalGas.Calculations.GOST31371P1_2.UI.Design
{
    public class EjectCheckTypeConverter : EnumConverterTemplate<EjectCheck>
    {
        /// <summary></summary>
        /// <returns></returns>
		protected override string[] GetItemNames()
		{ return new string[] { "Нет", "Граббса 1", "Граббса N (все высокие или низкие)", "Граббса 2 (1 высокий и 1 низкий)", "Нормальное распределение" }; }
    }

    public class MeasureTypeConverter : EnumConverterTemplate<MeasureType>
    {
        /// <summary></summary>
        /// <returns></returns>
        protected override string[] GetItemNames()
        { return new string[] { "Равноточные", "Неравноточные" }; }
    }
}
