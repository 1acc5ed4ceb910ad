/*
 * Declares CAN number parameter 1664 in TxOD mode, described as the remaining pump-controller
 * running time. Both formula strings are left empty.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd {
  internal class VGH_PUMP2_CONT_RUNTIMEDUE_1664_Param : CanNumberParam {
    public VGH_PUMP2_CONT_RUNTIMEDUE_1664_Param() {
      Name = "VGH_PUMP2_CONT_RUNTIMEDUE_1664";
      Id = 1664;
      Formula = "";
      DestFormula = "";
      Description = "насос контроллер время работы остаток";
      TransferMode = TransferMode.TxOD;
    }
  }
}
