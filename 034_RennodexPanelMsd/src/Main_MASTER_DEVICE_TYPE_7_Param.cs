/*
 * A Tx number parameter reporting the device type; its Id 0x7 matches the 7 in the class name.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class Main_MASTER_DEVICE_TYPE_7_Param : CanNumberParam
{
    public Main_MASTER_DEVICE_TYPE_7_Param()
    {
        Name = "Main_MASTER_DEVICE_TYPE_7";
        Id = 0x7;
        Formula = "";
        DestFormula = "";
        Description = "Тип устройства";
        TransferMode = TransferMode.Tx; 
    }
}
