/*
 * Declares CAN number parameter 1661 in TxOD mode, described as the ТМН oil running time. Both
 * formula strings are left empty.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd {
  internal class VGH_PUMP2_OIL_RUNTIME_1661_Param : CanNumberParam {
    public VGH_PUMP2_OIL_RUNTIME_1661_Param() {
      Name = "VGH_PUMP2_OIL_RUNTIME_1661";
      Id = 1661;
      Formula = "";
      DestFormula = "";
      Description = "ТМН время работы масла";
      TransferMode = TransferMode.TxOD;
    }
  }
}
