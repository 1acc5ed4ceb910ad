/*
 * Mirrors parameter 155 at Id 175, twenty higher: a numeric Rx setpoint for the DC scale DAC.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class QG2_DAC_SCALE_DC_175_Param: CanNumberParam
{
    public QG2_DAC_SCALE_DC_175_Param()
    {
        Name = "QG2_DAC_SCALE_DC_175";
        Id = 175u;
        Formula = "";
        DestFormula = "";
        Description = "Задание ЦАПа масштаба DC";
        TransferMode = TransferMode.Rx;
    }
}
