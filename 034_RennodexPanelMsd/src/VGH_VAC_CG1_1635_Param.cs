using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd {
  /// <summary>
  /// Declares CAN number parameter 1635, a Tx pressure from convectron gauge 1. Its formula X
  /// passes the raw value unchanged.
  /// </summary>
  internal class VGH_VAC_CG1_1635_Param : CanNumberParam {
    public VGH_VAC_CG1_1635_Param() {
      Name = "VGH_VAC_CG1_1635";
      Id = 1635;
      Formula = "X";
      DestFormula = "";
      Description = "давление конвектрон 1";
      TransferMode = TransferMode.Tx;
    }
  }
}
