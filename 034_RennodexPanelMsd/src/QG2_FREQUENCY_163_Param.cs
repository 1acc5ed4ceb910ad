/*
 * Mirrors parameter 143 at Id 163, twenty higher: a numeric Rx setpoint for the RF generator
 * frequency.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class QG2_FREQUENCY_163_Param: CanNumberParam
{
    public QG2_FREQUENCY_163_Param()
    {
        Name = "QG2_FREQUENCY_163";
        Id = 163u;
        Formula = "";
        DestFormula = "";
        Description = "Задание частоты генератора RF";
        TransferMode = TransferMode.Rx;
    }
}
