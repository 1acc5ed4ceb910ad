/*
 * Mirrors parameter 156 at Id 176, twenty higher: a numeric Rx setpoint for the reserve DAC value.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class QG2_DAC_RESERVE_176_Param: CanNumberParam
{
    public QG2_DAC_RESERVE_176_Param()
    {
        Name = "QG2_DAC_RESERVE_176";
        Id = 176u;
        Formula = "";
        DestFormula = "";
        Description = "Задание резервного ЦАПа";
        TransferMode = TransferMode.Rx;
    }
}
