/*
 * Describes parameter 114 as eight flags, one for every bit of the shared Data value from B0 to
 * B7. They are added to Flags in bit order and kept in read-only properties for direct use.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd
{
    /// <summary>
    /// Панель СД ->  Панель управления
    /// </summary>

    #region VGH_PLUG_VALVES_114_Param
    internal class VGH_PLUG_VALVES_114_Param : CanFlagsParam1B
	{
		public VGH_PLUG_VALVES_114_Param()
		{
			Name = "VGH_PLUG_VALVES_114";
			Id = 114;
			Description = "клапаны";
			TransferMode = TransferMode.TxOD;
			// All eight bits are taken, so this byte has no free bit left for another flag. Each
			// lambda pair reads and writes the Data property itself rather than a captured value,
			// so a flag set through one property is seen by code that reads Data or another flag.
			Flags.Add(CI1_ = new CanFlag1B(() => Data, (u) => Data = u) { Name = "CI1_", 	Description = "", Bit = Bits.B0 });
			Flags.Add(CI2_ = new CanFlag1B(() => Data, (u) => Data = u) { Name = "CI2_", 	Description = "", Bit = Bits.B1 });
			Flags.Add(CI3_ = new CanFlag1B(() => Data, (u) => Data = u) { Name = "CI3_", 	Description = "", Bit = Bits.B2 });
			Flags.Add(VI = new CanFlag1B(() => Data, (u) => Data = u) { Name = "VI", 	Description = "", Bit = Bits.B3 });
			Flags.Add(CG1_ = new CanFlag1B(() => Data, (u) => Data = u) { Name = "CG1_", 	Description = "calibration gas", Bit = Bits.B4 });
			Flags.Add(CG2_ = new CanFlag1B(() => Data, (u) => Data = u) { Name = "CG2_", 	Description = "", Bit = Bits.B5 });
			Flags.Add(RES1_ = new CanFlag1B(() => Data, (u) => Data = u) { Name = "RES1_", 	Description = "", Bit = Bits.B6 });
			Flags.Add(RES2_= new CanFlag1B(() => Data, (u) => Data = u) { Name = "RES2_", 	Description = "", Bit = Bits.B7 });

		}

		public CanFlag1B CI1_ { get; }
		public CanFlag1B CI2_ { get; }
		public CanFlag1B CI3_ { get; }
		public CanFlag1B VI { get; }
		public CanFlag1B CG1_ { get; }
		public CanFlag1B CG2_ { get; }
		public CanFlag1B RES1_ { get; }
		public CanFlag1B RES2_ { get; }

	}
    #endregion VGH_PLUG_VALVES_114_Param

}
