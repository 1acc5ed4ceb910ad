/*
 * Declares CAN number parameter 1654 in TxOD mode, described as the ТМН motor running time. Both
 * formula strings are left empty.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd {
  internal class VGH_PUMP1_PUMP_RUNTIME_1654_Param : CanNumberParam {
    public VGH_PUMP1_PUMP_RUNTIME_1654_Param() {
      Name = "VGH_PUMP1_PUMP_RUNTIME_1654";
      Id = 1654;
      Formula = "";
      DestFormula = "";
      Description = "ТМН время работы двигателя";
      TransferMode = TransferMode.TxOD;
    }
  }
}
