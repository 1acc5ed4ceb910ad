/*
 * Declares CAN number parameter 1641, a Tx voltage diagnostic described as +2.3 V. It is scaled by
 * X/100, so raw 230 reads as 2.30.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd {
  internal class VGH_DIAG_VOLT33V_1641_Param : CanNumberParam {
    public VGH_DIAG_VOLT33V_1641_Param() {
      Name = "VGH_DIAG_VOLT33V_1641";
      Id = 1641;
      Formula = "X/100";
      DestFormula = "";
      Description = "диагностика напряжение +2.3В ";
      TransferMode = TransferMode.Tx;
    }
  }
}
