/*
 * Declares CAN number parameter 1667 in TxOD mode, described as the pump start count. Both formula
 * strings are left empty.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd {
  internal class VGH_PUMP2_PUMP_CYCLES_1667_Param : CanNumberParam {
    public VGH_PUMP2_PUMP_CYCLES_1667_Param() {
      Name = "VGH_PUMP2_PUMP_CYCLES_1667";
      Id = 1667;
      Formula = "";
      DestFormula = "";
      Description = "насос количество запусков";
      TransferMode = TransferMode.TxOD;
    }
  }
}
