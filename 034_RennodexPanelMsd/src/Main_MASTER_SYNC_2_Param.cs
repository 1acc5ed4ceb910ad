/*
 * An Rx number parameter for synchronization, with Id 0x2 matching the 2 in the class name.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class Main_MASTER_SYNC_2_Param : CanNumberParam
{
    public Main_MASTER_SYNC_2_Param()
    {
        Name = "Main_MASTER_SYNC_2";
        Id = 0x2;
        Formula = "";
        DestFormula = "";
        Description = "Синхронизация";
        TransferMode = TransferMode.Rx; 
    }
}
