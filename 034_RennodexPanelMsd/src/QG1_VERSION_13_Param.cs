/*
 * A TxOD number parameter carrying the hardware and software version; Id 0xd equals 13, as in the
 * class name.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class QG1_VERSION_13_Param : CanNumberParam
{
    public QG1_VERSION_13_Param()
    {
        Name = "QG1_VERSION_13";
        Id = 0xd;
        Formula = "";
        DestFormula = "";
        Description = "Версия HW/SW";
        TransferMode = TransferMode.TxOD; 
    }
}
