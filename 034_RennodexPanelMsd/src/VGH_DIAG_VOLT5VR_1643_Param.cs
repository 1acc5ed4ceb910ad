/*
 * Declares CAN number parameter 1643, a Tx diagnostic of the +5 V reference voltage. It is scaled
 * by X/100, so raw 500 reads as 5.00.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd {
  internal class VGH_DIAG_VOLT5VR_1643_Param : CanNumberParam {
    public VGH_DIAG_VOLT5VR_1643_Param() {
      Name = "VGH_DIAG_VOLT5VR_1643";
      Id = 1643;
      Formula = "X/100";
      DestFormula = "";
      Description = "диагностика напряжение +5В оп";
      TransferMode = TransferMode.Tx;
    }
  }
}
