/*
 * Declares CAN number parameter 1658 in TxOD mode, described as the ТМН controller running time.
 * Both formula strings are left empty.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd {
  internal class VGH_PUMP2_CONT_RUNTIME_1658_Param : CanNumberParam {
    public VGH_PUMP2_CONT_RUNTIME_1658_Param() {
      Name = "VGH_PUMP2_CONT_RUNTIME_1658";
      Id = 1658;
      Formula = "";
      DestFormula = "";
      Description = "ТМН время работы контроллера";
      TransferMode = TransferMode.TxOD;
    }
  }
}
