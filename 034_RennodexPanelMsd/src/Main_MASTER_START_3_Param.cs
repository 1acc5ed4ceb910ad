/*
 * An Rx number parameter for the start command, with Id 0x3 matching the class name's 3.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class Main_MASTER_START_3_Param : CanNumberParam
{
    public Main_MASTER_START_3_Param()
    {
        Name = "Main_MASTER_START_3";
        Id = 0x3;
        Formula = "";
        DestFormula = "";
        Description = "Старт";
        TransferMode = TransferMode.Rx; 
    }
}
