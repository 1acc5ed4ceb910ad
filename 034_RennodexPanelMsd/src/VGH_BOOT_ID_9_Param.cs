/*
 * A number parameter for the bootloader channel, with Id 0x9 and a TransferMode that sets both Rx
 * and Tx.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class VGH_BOOT_ID_9_Param : CanNumberParam
{
    public VGH_BOOT_ID_9_Param()
    {
        Name = "VGH_BOOT_ID_9";
        Id = 0x9;
        Formula = "";
        DestFormula = "";
        Description = "канал загрузчика";
        TransferMode = TransferMode.Rx | TransferMode.Tx; 
    }
}
