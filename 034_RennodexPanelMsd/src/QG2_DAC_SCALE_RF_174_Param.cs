/*
 * Mirrors parameter 154 at Id 174, twenty higher: a numeric Rx setpoint for the RF scale DAC.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class QG2_DAC_SCALE_RF_174_Param: CanNumberParam
{
    public QG2_DAC_SCALE_RF_174_Param()
    {
        Name = "QG2_DAC_SCALE_RF_174";
        Id = 174u;
        Formula = "";
        DestFormula = "";
        Description = "Задание ЦАПа масштаба RF";
        TransferMode = TransferMode.Rx;
    }
}
