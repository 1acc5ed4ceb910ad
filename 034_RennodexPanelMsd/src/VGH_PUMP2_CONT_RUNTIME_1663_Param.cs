/*
 * Declares CAN number parameter 1663 in TxOD mode, described as the pump-controller running time.
 * Both formula strings are left empty.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd {
  internal class VGH_PUMP2_CONT_RUNTIME_1663_Param : CanNumberParam {
    public VGH_PUMP2_CONT_RUNTIME_1663_Param() {
      Name = "VGH_PUMP2_CONT_RUNTIME_1663";
      Id = 1663;
      Formula = "";
      DestFormula = "";
      Description = "насос контроллер время работы";
      TransferMode = TransferMode.TxOD;
    }
  }
}
