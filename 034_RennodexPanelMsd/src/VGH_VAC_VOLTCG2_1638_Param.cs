using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd {
  /// <summary>
  /// Declares CAN number parameter 1638, a Tx voltage from convectron gauge 2. It is scaled by
  /// X/1000, so raw 4200 reads as 4.200.
  /// </summary>
  internal class VGH_VAC_VOLTCG2_1638_Param : CanNumberParam {
    public VGH_VAC_VOLTCG2_1638_Param() {
      Name = "VGH_VAC_VOLTCG2_1638";
      Id = 1638;
      Formula = "X/1000";
      DestFormula = "";
      Description = "напряжение ковектрон 2";
      TransferMode = TransferMode.Tx;
    }
  }
}
