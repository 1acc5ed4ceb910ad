/*
 * Declares numeric parameter 155 with TransferMode Rx, whose Description labels it the DC scale
 * DAC setpoint value.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class QG1_DAC_SCALE_DC_155_Param: CanNumberParam
{
    public QG1_DAC_SCALE_DC_155_Param()
    {
        Name = "QG1_DAC_SCALE_DC_155";
        Id = 155u;
        Formula = "";
        DestFormula = "";
        Description = "Задание ЦАПа масштаба DC";
        TransferMode = TransferMode.Rx;
    }
}
