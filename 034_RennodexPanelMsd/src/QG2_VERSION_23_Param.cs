/*
 * A TxOD number parameter carrying the hardware and software version; Id 0x17 equals 23, as in the
 * class name.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class QG2_VERSION_23_Param : CanNumberParam
{
    public QG2_VERSION_23_Param()
    {
        Name = "QG2_VERSION_23";
        Id = 0x17;
        Formula = "";
        DestFormula = "";
        Description = "Версия HW/SW";
        TransferMode = TransferMode.TxOD; 
    }
}
