/*
 * Describes parameter 113 as six fan flags, FAN1_ to FAN6_. Each is a CanFlag1B bound to the
 * shared Data value through getter and setter lambdas and mapped to bits B0 to B5 in order.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd
{
    /// <summary>
    /// Панель СД ->  Панель управления
    /// </summary>

    #region VGH_PLUG_FAN_113_Param
    internal class VGH_PLUG_FAN_113_Param : CanFlagsParam1B
	{
		public VGH_PLUG_FAN_113_Param()
		{
			Name = "VGH_PLUG_FAN_113";
			Id = 113;
			Description = "вентиляторы";
			TransferMode = TransferMode.TxOD;
			// The flag number is one more than its bit index, so FAN4_ is B3. Bits B6 and B7 are
			// left without a flag object.
			Flags.Add(FAN1_ = new CanFlag1B(() => Data, (u) => Data  = u) { Name = "FAN1_", Description = "", Bit = Bits.B0 });
			Flags.Add(FAN2_ = new CanFlag1B(() => Data, (u) => Data  = u) { Name = "FAN2_", Description = "", Bit = Bits.B1 });
			Flags.Add(FAN3_ = new CanFlag1B(() => Data, (u) => Data  = u) { Name = "FAN3_", Description = "", Bit = Bits.B2 });
			Flags.Add(FAN4_ = new CanFlag1B(() => Data, (u) => Data  = u) { Name = "FAN4_", Description = "", Bit = Bits.B3 });
			Flags.Add(FAN5_ = new CanFlag1B(() => Data, (u) => Data  = u) { Name = "FAN5_", Description = "", Bit = Bits.B4 });
			Flags.Add(FAN6_ = new CanFlag1B(() => Data, (u) => Data  = u) { Name = "FAN6_", Description = "", Bit = Bits.B5 });

		}

		public CanFlag1B FAN1_ { get; }
		public CanFlag1B FAN2_ { get; }
		public CanFlag1B FAN3_ { get; }
		public CanFlag1B FAN4_ { get; }
		public CanFlag1B FAN5_ { get; }
		public CanFlag1B FAN6_ { get; }


    }
    #endregion VGH_PLUG_FAN_113_Param
}
