/*
 * Declares CAN number parameter 1670 in TxOD mode, described as the remaining bearing running
 * time. Both formula strings are left empty.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd {
  internal class VGH_PUMP2_BEARING_RUNTIMEDUE_1670_Param : CanNumberParam {
    public VGH_PUMP2_BEARING_RUNTIMEDUE_1670_Param() {
      Name = "VGH_PUMP2_BEARING_RUNTIMEDUE_1670";
      Id = 1670;
      Formula = "";
      DestFormula = "";
      Description = "подшипники время работы остаток";
      TransferMode = TransferMode.TxOD;
    }
  }
}
