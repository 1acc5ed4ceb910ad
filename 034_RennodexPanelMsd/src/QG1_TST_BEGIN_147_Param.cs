/*
 * Declares numeric Rx parameter 147, whose Description labels it the starting value used for a
 * test.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class QG1_TST_BEGIN_147_Param: CanNumberParam
{
    public QG1_TST_BEGIN_147_Param()
    {
        Name = "QG1_TST_BEGIN_147";
        Id = 147u;
        Formula = "";
        DestFormula = "";
        Description = "Параметр начальное значение для теста";
        TransferMode = TransferMode.Rx;
    }
}
