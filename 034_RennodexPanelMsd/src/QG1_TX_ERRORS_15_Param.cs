/*
 * A TxOD number parameter counting transmit errors; Id 0xf is 15 in decimal, as in the class name.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class QG1_TX_ERRORS_15_Param : CanNumberParam
{
    public QG1_TX_ERRORS_15_Param()
    {
        Name = "QG1_TX_ERRORS_15";
        Id = 0xf;
        Formula = "";
        DestFormula = "";
        Description = "Счетчик ошибок передачи";
        TransferMode = TransferMode.TxOD; 
    }
}
