/*
 * Declares numeric parameter 153 with TransferMode Rx, whose Description labels it the setpoint of
 * the main RF DAC.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class QG1_DAC_MAIN_153_Param: CanNumberParam
{
    public QG1_DAC_MAIN_153_Param()
    {
        Name = "QG1_DAC_MAIN_153";
        Id = 153u;
        Formula = "";
        DestFormula = "";
        Description = "Задание основного ЦАПа RF";
        TransferMode = TransferMode.Rx;
    }
}
