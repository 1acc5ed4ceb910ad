/*
 * A TxOD number parameter counting receive errors; Id 0xe is 14 in decimal, as in the class name.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class QG1_RX_ERRORS_14_Param : CanNumberParam
{
    public QG1_RX_ERRORS_14_Param()
    {
        Name = "QG1_RX_ERRORS_14";
        Id = 0xe;
        Formula = "";
        DestFormula = "";
        Description = "Счетчик ошибок приема";
        TransferMode = TransferMode.TxOD; 
    }
}
