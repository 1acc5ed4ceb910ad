/*
 * Declares numeric Rx parameter 145, whose Description labels it the amplitude used for a test.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class QG1_TST_AMP_145_Param: CanNumberParam
{
    public QG1_TST_AMP_145_Param()
    {
        Name = "QG1_TST_AMP_145";
        Id = 145u;
        Formula = "";
        DestFormula = "";
        Description = "Параметр амплитуда для теста";
        TransferMode = TransferMode.Rx;
    }
}
