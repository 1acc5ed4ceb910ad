/*
 * Declares CAN number parameter 1659 in TxOD mode, described as the ТМН motor running time. Both
 * formula strings are left empty.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd {
  internal class VGH_PUMP2_PUMP_RUNTIME_1659_Param : CanNumberParam {
    public VGH_PUMP2_PUMP_RUNTIME_1659_Param() {
      Name = "VGH_PUMP2_PUMP_RUNTIME_1659";
      Id = 1659;
      Formula = "";
      DestFormula = "";
      Description = "ТМН время работы двигателя";
      TransferMode = TransferMode.TxOD;
    }
  }
}
