/*
 * Declares CAN number parameter 1665 in TxOD mode, described as pump running time. Both formula
 * strings are left empty.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd {
  internal class VGH_PUMP2_PUMP_RUNTIME_1665_Param : CanNumberParam {
    public VGH_PUMP2_PUMP_RUNTIME_1665_Param() {
      Name = "VGH_PUMP2_PUMP_RUNTIME_1665";
      Id = 1665;
      Formula = "";
      DestFormula = "";
      Description = "насос время работы";
      TransferMode = TransferMode.TxOD;
    }
  }
}
