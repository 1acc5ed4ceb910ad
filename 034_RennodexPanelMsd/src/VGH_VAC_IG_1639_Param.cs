using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd {
  /// <summary>
  /// Declares CAN number parameter 1639, a Tx deep-vacuum pressure. It is scaled by X/1000, so raw
  /// 1500 reads as 1.500.
  /// </summary>
  internal class VGH_VAC_IG_1639_Param : CanNumberParam {
    public VGH_VAC_IG_1639_Param() {
      Name = "VGH_VAC_IG_1639";
      Id = 1639;
      Formula = "X/1000";
      DestFormula = "";
      Description = "давление глубокий вакуум";
      TransferMode = TransferMode.Tx;
    }
  }
}
