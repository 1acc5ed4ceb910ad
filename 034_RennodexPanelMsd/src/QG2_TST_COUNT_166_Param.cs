/*
 * Mirrors parameter 146 at Id 166, twenty higher: a numeric Rx value for the test counter.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class QG2_TST_COUNT_166_Param: CanNumberParam
{
    public QG2_TST_COUNT_166_Param()
    {
        Name = "QG2_TST_COUNT_166";
        Id = 166u;
        Formula = "";
        DestFormula = "";
        Description = "Параметр счетчик для теста";
        TransferMode = TransferMode.Rx;
    }
}
