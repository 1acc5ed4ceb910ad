/*
 * Declares numeric parameter 154 with TransferMode Rx, whose Description labels it the RF scale
 * DAC setpoint value.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class QG1_DAC_SCALE_RF_154_Param: CanNumberParam
{
    public QG1_DAC_SCALE_RF_154_Param()
    {
        Name = "QG1_DAC_SCALE_RF_154";
        Id = 154u;
        Formula = "";
        DestFormula = "";
        Description = "Задание ЦАПа масштаба RF";
        TransferMode = TransferMode.Rx;
    }
}
