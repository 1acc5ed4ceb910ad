/*
 * Declares CAN number parameter 1648, a Tx value described as ADC temperature. Its formula X/100
 * reads raw 2150 as 21.50.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd {
  internal class VGH_DIAG_TEMPADC_1648_Param : CanNumberParam {
    public VGH_DIAG_TEMPADC_1648_Param() {
      Name = "VGH_DIAG_TEMPADC_1648";
      Id = 1648;
      Formula = "X/100";
      DestFormula = "";
      Description = "температура АЦП";
      TransferMode = TransferMode.Tx;
    }
  }
}
