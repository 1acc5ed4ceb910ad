/*
 * Declares CAN number parameter 1660 in TxOD mode, described as the ТМН bearing running time. Both
 * formula strings are left empty.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd {
  internal class VGH_PUMP2_BEARING_RUNTIME_1660_Param : CanNumberParam {
    public VGH_PUMP2_BEARING_RUNTIME_1660_Param() {
      Name = "VGH_PUMP2_BEARING_RUNTIME_1660";
      Id = 1660;
      Formula = "";
      DestFormula = "";
      Description = "ТМН время работы подшипника";
      TransferMode = TransferMode.TxOD;
    }
  }
}
