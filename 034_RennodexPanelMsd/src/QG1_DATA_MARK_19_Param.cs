/*
 * A Tx number parameter used as a marker or counter of transmitted data; Id 0x13 is 19 in decimal.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class QG1_DATA_MARK_19_Param : CanNumberParam
{
    public QG1_DATA_MARK_19_Param()
    {
        Name = "QG1_DATA_MARK_19";
        Id = 0x13;
        Formula = "";
        DestFormula = "";
        Description = "Маркер/счетчик передаваемых данных ";
        TransferMode = TransferMode.Tx; 
    }
}
