/*
 * Defines parameter 202 with one ReqParam flag on bit B0 bound to its Data; it is the only
 * parameter here whose TransferMode is RxReq.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class FCTRL_REQPARAM_202_Param: CanFlagsParam1B
{
    public FCTRL_REQPARAM_202_Param()
    {
        Name = "FCTRL_REQPARAM_202";
        Id = 202u;
        Description = "Запрос параметров";
        TransferMode = TransferMode.RxReq;

        Flags.Add(ReqParam = new CanFlag1B(() => Data, u => { Data = u; }) { Name = "ReqParam", Description = "", Bit = Bits.B0 });
    }

        public CanFlag1B ReqParam { get; }

}
