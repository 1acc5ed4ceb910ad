/*
 * Declares Rx parameter 151 for starting tests; unlike start packets 141 and 142 it derives from
 * CanNumberParam.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class QG1_START_TEST_151_Param: CanNumberParam
{
    public QG1_START_TEST_151_Param()
    {
        Name = "QG1_START_TEST_151";
        Id = 151u;
        Formula = "";
        DestFormula = "";
        Description = "Запуск тестов";
        TransferMode = TransferMode.Rx;
    }
}
