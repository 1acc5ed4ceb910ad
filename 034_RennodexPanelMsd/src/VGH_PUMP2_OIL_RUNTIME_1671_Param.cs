/*
 * Declares CAN number parameter 1671 in TxOD mode, described as oil running time. Both formula
 * strings are left empty.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd {
  internal class VGH_PUMP2_OIL_RUNTIME_1671_Param : CanNumberParam {
    public VGH_PUMP2_OIL_RUNTIME_1671_Param() {
      Name = "VGH_PUMP2_OIL_RUNTIME_1671";
      Id = 1671;
      Formula = "";
      DestFormula = "";
      Description = "масло время работы";
      TransferMode = TransferMode.TxOD;
    }
  }
}
