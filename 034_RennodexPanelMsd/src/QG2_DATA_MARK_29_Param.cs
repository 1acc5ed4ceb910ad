/*
 * A Tx number parameter used as a marker or counter of transmitted data; Id 0x1d is 29 in decimal.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class QG2_DATA_MARK_29_Param : CanNumberParam
{
    public QG2_DATA_MARK_29_Param()
    {
        Name = "QG2_DATA_MARK_29";
        Id = 0x1d;
        Formula = "";
        DestFormula = "";
        Description = "Маркер/счетчик передаваемых данных ";
        TransferMode = TransferMode.Tx; 
    }
}
