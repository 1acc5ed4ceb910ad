/*
 * Declares numeric Rx parameter 146, whose Description labels it the counter value used for a
 * test.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class QG1_TST_COUNT_146_Param: CanNumberParam
{
    public QG1_TST_COUNT_146_Param()
    {
        Name = "QG1_TST_COUNT_146";
        Id = 146u;
        Formula = "";
        DestFormula = "";
        Description = "Параметр счетчик для теста";
        TransferMode = TransferMode.Rx;
    }
}
