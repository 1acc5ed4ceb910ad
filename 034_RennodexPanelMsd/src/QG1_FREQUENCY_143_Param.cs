/*
 * Declares numeric parameter 143 with TransferMode Rx, whose Description labels it the RF
 * generator frequency setpoint value.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class QG1_FREQUENCY_143_Param: CanNumberParam
{
    public QG1_FREQUENCY_143_Param()
    {
        Name = "QG1_FREQUENCY_143";
        Id = 143u;
        Formula = "";
        DestFormula = "";
        Description = "Задание частоты генератора RF";
        TransferMode = TransferMode.Rx;
    }
}
