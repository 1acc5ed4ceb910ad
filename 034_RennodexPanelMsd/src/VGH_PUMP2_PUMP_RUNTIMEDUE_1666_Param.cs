/*
 * Declares CAN number parameter 1666 in TxOD mode, described as the remaining pump running time.
 * Both formula strings are left empty.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd {
  internal class VGH_PUMP2_PUMP_RUNTIMEDUE_1666_Param : CanNumberParam {
    public VGH_PUMP2_PUMP_RUNTIMEDUE_1666_Param() {
      Name = "VGH_PUMP2_PUMP_RUNTIMEDUE_1666";
      Id = 1666;
      Formula = "";
      DestFormula = "";
      Description = "насос время работы остаток";
      TransferMode = TransferMode.TxOD;
    }
  }
}
