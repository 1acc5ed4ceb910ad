/*
 * An Rx number parameter for the stop command, with Id 0x4 matching the class name's 4.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class Main_MASTER_STOP_4_Param : CanNumberParam
{
    public Main_MASTER_STOP_4_Param()
    {
        Name = "Main_MASTER_STOP_4";
        Id = 0x4;
        Formula = "";
        DestFormula = "";
        Description = "Стоп";
        TransferMode = TransferMode.Rx; 
    }
}
