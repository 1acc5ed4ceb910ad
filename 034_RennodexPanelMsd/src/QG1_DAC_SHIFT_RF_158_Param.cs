/*
 * Declares numeric parameter 158 with TransferMode Rx, whose Description labels it the RF shift
 * DAC setpoint value.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class QG1_DAC_SHIFT_RF_158_Param: CanNumberParam
{
    public QG1_DAC_SHIFT_RF_158_Param()
    {
        Name = "QG1_DAC_SHIFT_RF_158";
        Id = 158u;
        Formula = "";
        DestFormula = "";
        Description = "Задание ЦАПа сдвига RF";
        TransferMode = TransferMode.Rx;
    }
}
