/*
 * Describes parameter 112 as four flags, GAS1_ to GAS4_, kept both in Flags and in their own
 * read-only properties. All of them work on bits B0 to B3 of one shared Data value.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd
{
    /// <summary>
    /// Панель СД ->  Панель управления
    /// </summary>

    #region VGH_PLUG_GAS_112_Param
    internal class VGH_PLUG_GAS_112_Param : CanFlagsParam1B
	{
		public VGH_PLUG_GAS_112_Param()
		{
			Name = "VGH_PLUG_GAS_112";
			Id = 112;
			Description = "газы";
			TransferMode = TransferMode.TxOD;
			// Bits B4 to B7 have no flag here. Adding one means choosing an unused Bit and
			// following the same getter and setter pattern.
			Flags.Add(GAS1_	= new CanFlag1B(() => Data, (u) => Data  	= u) { Name = "GAS1_", 	Description = "", Bit = Bits.B0 });
			Flags.Add(GAS2_	= new CanFlag1B(() => Data, (u) => Data  	= u) { Name = "GAS2_", 	Description = "", Bit = Bits.B1 });
			Flags.Add(GAS3_	= new CanFlag1B(() => Data, (u) => Data  	= u) { Name = "GAS3_", 	Description = "", Bit = Bits.B2 });
			Flags.Add(GAS4_	= new CanFlag1B(() => Data, (u) => Data  	= u) { Name = "GAS4_", 	Description = "", Bit = Bits.B3 });

		}

		public CanFlag1B GAS1_ { get; }
		public CanFlag1B GAS2_ { get; }
		public CanFlag1B GAS3_ { get; }
		public CanFlag1B GAS4_ { get; }



	}
    #endregion VGH_PLUG_GAS_112_Param
}
