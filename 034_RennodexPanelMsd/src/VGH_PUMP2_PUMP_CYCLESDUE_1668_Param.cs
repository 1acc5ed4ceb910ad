/*
 * Declares CAN number parameter 1668 in TxOD mode, described as the remaining pump start count.
 * Both formula strings are left empty.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd {
  internal class VGH_PUMP2_PUMP_CYCLESDUE_1668_Param : CanNumberParam {
    public VGH_PUMP2_PUMP_CYCLESDUE_1668_Param() {
      Name = "VGH_PUMP2_PUMP_CYCLESDUE_1668";
      Id = 1668;
      Formula = "";
      DestFormula = "";
      Description = "насос количество запусков остаток";
      TransferMode = TransferMode.TxOD;
    }
  }
}
