/*
 * Declares numeric parameter 159 with TransferMode Rx, whose Description labels it the DC shift
 * DAC setpoint value.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class QG1_DAC_SHIFT_DC_159_Param: CanNumberParam
{
    public QG1_DAC_SHIFT_DC_159_Param()
    {
        Name = "QG1_DAC_SHIFT_DC_159";
        Id = 159u;
        Formula = "";
        DestFormula = "";
        Description = "Задание ЦАПа сдвига DC";
        TransferMode = TransferMode.Rx;
    }
}
