/*
 * Supplies the texts shown in the settings grid for the confidence level, in the same order as
 * AlphaSize's members Alpha95 and Alpha99.
 */
using Rennodex.NaturalGas.Calculations.GOST31371P1_2;
using Rennodex.NaturalGas.Calculations.GOST31371P7;
using Rennodex.NaturalGas.Calculations.GOST31371P7.UI.Presenters;
using Rennodex.NaturalGas.UI.Design;
using System.Windows.Forms.Design;
using Rennodex.NaturalGas.Calculations.GOST31371P7.UI.Design;

namespace Rennodex.NaturalGas.Calculations.GOST31371P1_2.UI.Design
{
    public class AlphaTypeConverter : EnumConverterTemplate<AlphaSize>
    {
        /// <summary></summary>
        /// <returns></returns>
        protected override string[] GetItemNames()
        { return new string[] { "95%", "99%" }; }
    }
}
