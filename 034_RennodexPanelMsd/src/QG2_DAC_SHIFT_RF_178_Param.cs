/*
 * Mirrors parameter 158 at Id 178, twenty higher: a numeric Rx setpoint for the RF shift DAC.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class QG2_DAC_SHIFT_RF_178_Param: CanNumberParam
{
    public QG2_DAC_SHIFT_RF_178_Param()
    {
        Name = "QG2_DAC_SHIFT_RF_178";
        Id = 178u;
        Formula = "";
        DestFormula = "";
        Description = "Задание ЦАПа сдвига RF";
        TransferMode = TransferMode.Rx;
    }
}
