/*
 * Declares CAN number parameter 1640, a Tx diagnostic of the +2.5 V reference voltage. It is
 * scaled by X/100, so raw 250 reads as 2.50.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd {
  internal class VGH_DIAG_VOLT25VR_1640_Param : CanNumberParam {
    public VGH_DIAG_VOLT25VR_1640_Param() {
      Name = "VGH_DIAG_VOLT25VR_1640";
      Id = 1640;
      Formula = "X/100";
      DestFormula = "";
      Description = "диагностика напряжение +2.5В оп";
      TransferMode = TransferMode.Tx;
    }
  }
}
