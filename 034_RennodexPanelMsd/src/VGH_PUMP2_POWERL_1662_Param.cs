/*
 * Declares CAN number parameter 1662 in TxOD mode, described as the pump power limit. Both formula
 * strings are left empty.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd {
  internal class VGH_PUMP2_POWERL_1662_Param : CanNumberParam {
    public VGH_PUMP2_POWERL_1662_Param() {
      Name = "VGH_PUMP2_POWERL_1662";
      Id = 1662;
      Formula = "";
      DestFormula = "";
      Description = "насос ограничение мощности";
      TransferMode = TransferMode.TxOD;
    }
  }
}
