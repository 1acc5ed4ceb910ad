/*
 * Declares numeric parameter 157 with TransferMode Rx, whose Description labels it the quadrupole
 * offset DAC setpoint.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class QG1_DAC_OFFSET_157_Param: CanNumberParam
{
    public QG1_DAC_OFFSET_157_Param()
    {
        Name = "QG1_DAC_OFFSET_157";
        Id = 157u;
        Formula = "";
        DestFormula = "";
        Description = "Задание ЦАПа смещения квадруполя";
        TransferMode = TransferMode.Rx;
    }
}
