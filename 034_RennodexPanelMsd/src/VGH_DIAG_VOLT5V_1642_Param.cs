/*
 * Declares CAN number parameter 1642, a Tx diagnostic of the +5 V supply. It is scaled by X/100,
 * so raw 498 reads as 4.98.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd {
  internal class VGH_DIAG_VOLT5V_1642_Param : CanNumberParam {
    public VGH_DIAG_VOLT5V_1642_Param() {
      Name = "VGH_DIAG_VOLT5V_1642";
      Id = 1642;
      Formula = "X/100";
      DestFormula = "";
      Description = "диагностика напряжение +5В";
      TransferMode = TransferMode.Tx;
    }
  }
}
