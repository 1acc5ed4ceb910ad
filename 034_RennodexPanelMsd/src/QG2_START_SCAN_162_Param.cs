/*
 * Mirrors parameter 142 at Id 162; it is a flag parameter to which this constructor adds no flags.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class QG2_START_SCAN_162_Param: CanFlagsParam1B
{
    public QG2_START_SCAN_162_Param()
    {
        Name = "QG2_START_SCAN_162";
        Id = 162u;
        Description = "Пакет начала скана";
        TransferMode = TransferMode.Rx;
    }
}
