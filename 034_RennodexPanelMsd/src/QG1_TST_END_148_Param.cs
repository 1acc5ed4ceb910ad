/*
 * Declares numeric Rx parameter 148, whose Description labels it the ending value used for a test.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class QG1_TST_END_148_Param: CanNumberParam
{
    public QG1_TST_END_148_Param()
    {
        Name = "QG1_TST_END_148";
        Id = 148u;
        Formula = "";
        DestFormula = "";
        Description = "Параметр конечное значение для теста";
        TransferMode = TransferMode.Rx;
    }
}
