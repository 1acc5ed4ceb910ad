/*
 * Declares parameter 95, a single-flag request whose Err_req flag sits at bit B0 of Data; unlike
 * the other parameters here, it uses TransferMode.RxReq instead of Tx.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;
/// <summary>
/// Запрос ошибок подробный
/// </summary>
internal class VGH_MASTER_REQ_ERR_95_Param : CanFlagsParam1B
{
    public VGH_MASTER_REQ_ERR_95_Param()
    {
        Name = "VGH_MASTER_REQ_ERR_95";
        Id = 95;
        Description = "Запрос ошибок подробный";
        TransferMode = TransferMode.RxReq;
        Flags.Add(Err_req = new (() => Data, u => Data = u) { Name = "Err_req", Description = "запрос ошибок", Bit = Bits.B0 });
    }

    public CanFlag1B Err_req { get; }
}
