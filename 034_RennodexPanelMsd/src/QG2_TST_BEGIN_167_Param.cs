/*
 * Mirrors parameter 147 at Id 167, twenty higher: a numeric Rx value for the test starting point.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class QG2_TST_BEGIN_167_Param: CanNumberParam
{
    public QG2_TST_BEGIN_167_Param()
    {
        Name = "QG2_TST_BEGIN_167";
        Id = 167u;
        Formula = "";
        DestFormula = "";
        Description = "Параметр начальное значение для теста";
        TransferMode = TransferMode.Rx;
    }
}
