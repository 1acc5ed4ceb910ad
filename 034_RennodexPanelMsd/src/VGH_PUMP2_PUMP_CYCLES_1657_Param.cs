/*
 * Declares CAN number parameter 1657 in TxOD mode, described as the ТМН motor start count. Both
 * formula strings are left empty.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd {
  internal class VGH_PUMP2_PUMP_CYCLES_1657_Param : CanNumberParam {
    public VGH_PUMP2_PUMP_CYCLES_1657_Param() {
      Name = "VGH_PUMP2_PUMP_CYCLES_1657";
      Id = 1657;
      Formula = "";
      DestFormula = "";
      Description = "ТМН двигатель коичество запусков";
      TransferMode = TransferMode.TxOD;
    }
  }
}
