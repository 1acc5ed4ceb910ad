using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd {
  /// <summary>
  /// Declares CAN number parameter 1636, a Tx pressure from convectron gauge 2. Its formula X
  /// passes the raw value unchanged.
  /// </summary>
  internal class VGH_VAC_CG2_1636_Param : CanNumberParam {
    public VGH_VAC_CG2_1636_Param() {
      Name = "VGH_VAC_CG2_1636";
      Id = 1636;
      Formula = "X";
      DestFormula = "";
      Description = "давление конвектрон 2";
      TransferMode = TransferMode.Tx;
    }
  }
}
