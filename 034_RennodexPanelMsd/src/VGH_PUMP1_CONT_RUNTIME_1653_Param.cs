/*
 * Declares CAN number parameter 1653 in TxOD mode, described as the ТМН controller running time.
 * Both formula strings are left empty.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd {
  internal class VGH_PUMP1_CONT_RUNTIME_1653_Param : CanNumberParam {
    public VGH_PUMP1_CONT_RUNTIME_1653_Param() {
      Name = "VGH_PUMP1_CONT_RUNTIME_1653";
      Id = 1653;
      Formula = "";
      DestFormula = "";
      Description = "ТМН время работы контроллера";
      TransferMode = TransferMode.TxOD;
    }
  }
}
