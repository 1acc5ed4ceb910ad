/*
 * An Rx number parameter for errors, with Id 0x1 matching the 1 in the class name.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class Main_MASTER_FATAL_1_Param : CanNumberParam
{
    public Main_MASTER_FATAL_1_Param()
    {
        Name = "Main_MASTER_FATAL_1";
        Id = 0x1;
        Formula = "";
        DestFormula = "";
        Description = "Ошибки";
        TransferMode = TransferMode.Rx; 
    }
}
