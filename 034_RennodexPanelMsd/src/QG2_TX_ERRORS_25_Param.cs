/*
 * A TxOD number parameter counting transmit errors; Id 0x19 is 25 in decimal, as in the class
 * name.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class QG2_TX_ERRORS_25_Param : CanNumberParam
{
    public QG2_TX_ERRORS_25_Param()
    {
        Name = "QG2_TX_ERRORS_25";
        Id = 0x19;
        Formula = "";
        DestFormula = "";
        Description = "Счетчик ошибок передачи";
        TransferMode = TransferMode.TxOD; 
    }
}
