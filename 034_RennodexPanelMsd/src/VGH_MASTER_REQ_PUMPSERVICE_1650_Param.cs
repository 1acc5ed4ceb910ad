/*
 * Declares parameter 1650 in RxReq mode as a one-byte flags word. Its single flag, Service_req on
 * bit B0, reads and writes the inherited Data through the getter and setter lambdas it is given.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd {
  internal class VGH_MASTER_REQ_PUMPSERVICE_1650_Param : CanFlagsParam1B {
    public VGH_MASTER_REQ_PUMPSERVICE_1650_Param() {
      Name = "VGH_MASTER_REQ_PUMPSERVICE_1650";
      Id = 1650;
      Description = "";
      TransferMode = TransferMode.RxReq;
      Flags.Add(Service_req = new CanFlag1B(() => Data, u => Data = u) { Name = "Service_req", Description = "", Bit = Bits.B0 });
    }
    public CanFlag1B Service_req { get; }
  }
}
