/*
 * Declares CAN number parameter 1647, a Tx supply-voltage diagnostic numbered 2. Its formula X/100
 * turns raw 2500 into 25.00.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd {
  internal class VGH_DIAG_VOLT242V_1647_Param : CanNumberParam {
    public VGH_DIAG_VOLT242V_1647_Param() {
      Name = "VGH_DIAG_VOLT242V_1647";
      Id = 1647;
      Formula = "X/100";
      DestFormula = "";
      Description = "диагностика напряжение +25В 2";
      TransferMode = TransferMode.Tx;
    }
  }
}
