using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd {
  /// <summary>
  /// Declares CAN number parameter 1634, a Tx pump-controller temperature. It is scaled by X/100,
  /// so raw 4250 reads as 42.50.
  /// </summary>
  internal class VGH_PUMP2_TEMPCONTR_1634_Param : CanNumberParam {
    public VGH_PUMP2_TEMPCONTR_1634_Param() {
      Name = "VGH_PUMP2_TEMPCONTR_1634";
      Id = 1634;
      Formula = "X/100";
      DestFormula = "";
      Description = "температура контроллера насоса";
      TransferMode = TransferMode.Tx;
    }
  }
}
