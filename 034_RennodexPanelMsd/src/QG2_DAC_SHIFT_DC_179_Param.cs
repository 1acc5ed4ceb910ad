/*
 * Mirrors parameter 159 at Id 179, twenty higher: a numeric Rx setpoint for the DC shift DAC.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class QG2_DAC_SHIFT_DC_179_Param: CanNumberParam
{
    public QG2_DAC_SHIFT_DC_179_Param()
    {
        Name = "QG2_DAC_SHIFT_DC_179";
        Id = 179u;
        Formula = "";
        DestFormula = "";
        Description = "Задание ЦАПа сдвига DC";
        TransferMode = TransferMode.Rx;
    }
}
