/*
 * Mirrors parameter 157 at Id 177, twenty higher: a numeric Rx setpoint for the quadrupole offset
 * DAC.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class QG2_DAC_OFFSET_177_Param: CanNumberParam
{
    public QG2_DAC_OFFSET_177_Param()
    {
        Name = "QG2_DAC_OFFSET_177";
        Id = 177u;
        Formula = "";
        DestFormula = "";
        Description = "Задание ЦАПа смещения квадруполя";
        TransferMode = TransferMode.Rx;
    }
}
