/*
 * Declares CAN number parameter 1655 in TxOD mode, described as the ТМН bearing running time. Both
 * formula strings are left empty.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd {
  internal class VGH_PUMP1_BEARING_RUNTIME_1655_Param : CanNumberParam {
    public VGH_PUMP1_BEARING_RUNTIME_1655_Param() {
      Name = "VGH_PUMP1_BEARING_RUNTIME_1655";
      Id = 1655;
      Formula = "";
      DestFormula = "";
      Description = "ТМН время работы подшипника";
      TransferMode = TransferMode.TxOD;
    }
  }
}
