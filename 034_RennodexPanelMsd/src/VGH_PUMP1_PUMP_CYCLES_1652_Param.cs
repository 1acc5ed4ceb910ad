/*
 * Declares CAN number parameter 1652 in TxOD mode, described as the ТМН motor start count. Both
 * formula strings are left empty.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd {
  internal class VGH_PUMP1_PUMP_CYCLES_1652_Param : CanNumberParam {
    public VGH_PUMP1_PUMP_CYCLES_1652_Param() {
      Name = "VGH_PUMP1_PUMP_CYCLES_1652";
      Id = 1652;
      Formula = "";
      DestFormula = "";
      Description = "ТМН двигатель коичество запусков";
      TransferMode = TransferMode.TxOD;
    }
  }
}
