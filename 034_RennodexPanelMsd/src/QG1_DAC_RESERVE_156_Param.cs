/*
 * Declares numeric parameter 156 with TransferMode Rx, whose Description labels it the reserve DAC
 * setpoint value.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class QG1_DAC_RESERVE_156_Param: CanNumberParam
{
    public QG1_DAC_RESERVE_156_Param()
    {
        Name = "QG1_DAC_RESERVE_156";
        Id = 156u;
        Formula = "";
        DestFormula = "";
        Description = "Задание резервного ЦАПа";
        TransferMode = TransferMode.Rx;
    }
}
