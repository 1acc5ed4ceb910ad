/*
 * Declares CAN number parameter 1656 in TxOD mode, described as the ТМН oil running time. Both
 * formula strings are left empty.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd {
  internal class VGH_PUMP1_OIL_RUNTIME_1656_Param : CanNumberParam {
    public VGH_PUMP1_OIL_RUNTIME_1656_Param() {
      Name = "VGH_PUMP1_OIL_RUNTIME_1656";
      Id = 1656;
      Formula = "";
      DestFormula = "";
      Description = "ТМН время работы масла";
      TransferMode = TransferMode.TxOD;
    }
  }
}
