/*
 * Defines flag parameter 142 but adds no flags, so this constructor puts nothing into Flags.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class QG1_START_SCAN_142_Param: CanFlagsParam1B
{
    public QG1_START_SCAN_142_Param()
    {
        Name = "QG1_START_SCAN_142";
        Id = 142u;
        Description = "Пакет начала скана";
        TransferMode = TransferMode.Rx;
    }
}
