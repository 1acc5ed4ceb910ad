/*
 * Declares CAN number parameter 1644, a Tx diagnostic of the +5.2 V supply. It is scaled by X/100,
 * so raw 520 reads as 5.20.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd {
  internal class VGH_DIAG_VOLT52V_1644_Param : CanNumberParam {
    public VGH_DIAG_VOLT52V_1644_Param() {
      Name = "VGH_DIAG_VOLT52V_1644";
      Id = 1644;
      Formula = "X/100";
      DestFormula = "";
      Description = "диагностика напряжение +5.2В";
      TransferMode = TransferMode.Tx;
    }
  }
}
