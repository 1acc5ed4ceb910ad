/*
 * Declares CAN number parameter 1651 in TxOD mode, described as the pump power limit. Both formula
 * strings are left empty.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd {
  internal class VGH_PUMP1_POWERL_1651_Param : CanNumberParam {
    public VGH_PUMP1_POWERL_1651_Param() {
      Name = "VGH_PUMP1_POWERL_1651";
      Id = 1651;
      Formula = "";
      DestFormula = "";
      Description = "насос ограничение мощности";
      TransferMode = TransferMode.TxOD;
    }
  }
}
