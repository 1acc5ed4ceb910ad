/*
 * Mirrors parameter 145 at Id 165, twenty higher: a numeric Rx value for the test amplitude.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class QG2_TST_AMP_165_Param: CanNumberParam
{
    public QG2_TST_AMP_165_Param()
    {
        Name = "QG2_TST_AMP_165";
        Id = 165u;
        Formula = "";
        DestFormula = "";
        Description = "Параметр амплитуда для теста";
        TransferMode = TransferMode.Rx;
    }
}
