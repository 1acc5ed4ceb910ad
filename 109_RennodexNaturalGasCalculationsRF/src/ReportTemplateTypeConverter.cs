/*
 * Supplies the two display names for ReportTemplate values to the inherited EnumConverterTemplate
 * used by the settings grid.
 */
using System;
using Rennodex.NaturalGas.UI.Design;

namespace Rennodex.NaturalGas.Calculations.RFentaNix
{
    public class ReportTemplateTypeConverter : EnumConverterTemplate<ReportTemplate>
    {
        protected override String[] GetItemNames()
        {
            return new String[]
            {
                "Стандартный",
                "Заказчик-Пример",
            };
        }
    }
}
