/*
 * Mirrors parameter 148 at Id 168, twenty higher: a numeric Rx value for the test ending point.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class QG2_TST_END_168_Param: CanNumberParam
{
    public QG2_TST_END_168_Param()
    {
        Name = "QG2_TST_END_168";
        Id = 168u;
        Formula = "";
        DestFormula = "";
        Description = "Параметр конечное значение для теста";
        TransferMode = TransferMode.Rx;
    }
}
