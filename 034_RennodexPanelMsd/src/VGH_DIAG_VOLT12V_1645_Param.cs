/*
 * Declares CAN number parameter 1645, a Tx diagnostic of the +12 V supply voltage. It is scaled by
 * X/100, so raw 1200 reads as 12.00.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd {
  internal class VGH_DIAG_VOLT12V_1645_Param : CanNumberParam {
    public VGH_DIAG_VOLT12V_1645_Param() {
      Name = "VGH_DIAG_VOLT12V_1645";
      Id = 1645;
      Formula = "X/100";
      DestFormula = "";
      Description = "диагностика напряжение +12В";
      TransferMode = TransferMode.Tx;
    }
  }
}
