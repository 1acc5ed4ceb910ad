/*
 * Declares CAN number parameter 1649, a Tx value for the power-supply bay temperature. It is
 * scaled by formula X/100, so raw 3000 reads as 30.00.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd {
  internal class VGH_DIAG_TEMP_PS_1649_Param : CanNumberParam {
    public VGH_DIAG_TEMP_PS_1649_Param() {
      Name = "VGH_DIAG_TEMP_PS_1649";
      Id = 1649;
      Formula = "X/100";
      DestFormula = "";
      Description = "Температура отсека блоков питания";
      TransferMode = TransferMode.Tx;
    }
  }
}
