/*
 * Mirrors test-start parameter 151 at Id 171, twenty higher, as a numeric Rx parameter.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class QG2_START_TEST_171_Param: CanNumberParam
{
    public QG2_START_TEST_171_Param()
    {
        Name = "QG2_START_TEST_171";
        Id = 171u;
        Formula = "";
        DestFormula = "";
        Description = "Запуск тестов";
        TransferMode = TransferMode.Rx;
    }
}
