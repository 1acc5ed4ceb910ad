/*
 * Describes parameter 110 with TransferMode.RxReq and a single flag, Plug_req, bound to bit B0 of
 * the shared Data value; bits B1 to B7 get no flag object here.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd
{
    /// <summary>
    /// Панель управления -> Панель СД
    /// </summary>

    #region VGH_MASTER_REQ_PLUG_110_Param
    internal class VGH_MASTER_REQ_PLUG_110_Param : CanFlagsParam1B
    {
        public VGH_MASTER_REQ_PLUG_110_Param()
        {
            Name = "VGH_MASTER_REQ_PLUG_110";
            Id = 110;
            Description = "Запрос подключенных устройств";
            TransferMode = TransferMode.RxReq;
			Flags.Add(Plug_req 		= new CanFlag1B(() => Data, (u) => Data = u) { Name = "Plug_req", 		Description = "запрос подкл. устройств", Bit = Bits.B0 });

		}

		public CanFlag1B Plug_req { get; }


    }

    #endregion VGH_MASTER_REQ_PLUG_110_Param
}
