/*
 * An Rx number parameter for power control; Id 0x5 matches the 5 at the end of the class name.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class Main_MASTER_POWER_5_Param : CanNumberParam
{
    public Main_MASTER_POWER_5_Param()
    {
        Name = "Main_MASTER_POWER_5";
        Id = 0x5;
        Formula = "";
        DestFormula = "";
        Description = "Управление питанием";
        TransferMode = TransferMode.Rx; 
    }
}
