/*
 * A TxOD number parameter counting receive errors; Id 0x18 is 24 in decimal, as in the class name.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class QG2_RX_ERRORS_24_Param : CanNumberParam
{
    public QG2_RX_ERRORS_24_Param()
    {
        Name = "QG2_RX_ERRORS_24";
        Id = 0x18;
        Formula = "";
        DestFormula = "";
        Description = "Счетчик ошибок приема";
        TransferMode = TransferMode.TxOD; 
    }
}
