/*
 * Declares CAN number parameter 1669 in TxOD mode, described as bearing running time. Both formula
 * strings are left empty.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd {
  internal class VGH_PUMP2_BEARING_RUNTIME_1669_Param : CanNumberParam {
    public VGH_PUMP2_BEARING_RUNTIME_1669_Param() {
      Name = "VGH_PUMP2_BEARING_RUNTIME_1669";
      Id = 1669;
      Formula = "";
      DestFormula = "";
      Description = "подшипники время работы";
      TransferMode = TransferMode.TxOD;
    }
  }
}
