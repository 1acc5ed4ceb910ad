/*
 * Declares CAN number parameter 1646, a Tx diagnostic of the first +24 V supply voltage. It is
 * scaled by X/100, so raw 2400 reads as 24.00.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd {
  internal class VGH_DIAG_VOLT241V_1646_Param : CanNumberParam {
    public VGH_DIAG_VOLT241V_1646_Param() {
      Name = "VGH_DIAG_VOLT241V_1646";
      Id = 1646;
      Formula = "X/100";
      DestFormula = "";
      Description = "диагностика напряжение +24В 1";
      TransferMode = TransferMode.Tx;
    }
  }
}
