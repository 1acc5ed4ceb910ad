/*
 * Mirrors parameter 153 at Id 173, twenty higher: a numeric Rx setpoint for the main RF DAC.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class QG2_DAC_MAIN_173_Param: CanNumberParam
{
    public QG2_DAC_MAIN_173_Param()
    {
        Name = "QG2_DAC_MAIN_173";
        Id = 173u;
        Formula = "";
        DestFormula = "";
        Description = "Задание основного ЦАПа RF";
        TransferMode = TransferMode.Rx;
    }
}
