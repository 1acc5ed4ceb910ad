using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd {
  /// <summary>
  /// Declares CAN number parameter 1633, a Tx pump-motor temperature. It is scaled by X/100, so raw
  /// 3875 reads as 38.75.
  /// </summary>
  internal class VGH_PUMP2_TEMPMOTOR_1633_Param : CanNumberParam {
    public VGH_PUMP2_TEMPMOTOR_1633_Param() {
      Name = "VGH_PUMP2_TEMPMOTOR_1633";
      Id = 1633;
      Formula = "X/100";
      DestFormula = "";
      Description = "температура двигателя насоса";
      TransferMode = TransferMode.Tx;
    }
  }
}
