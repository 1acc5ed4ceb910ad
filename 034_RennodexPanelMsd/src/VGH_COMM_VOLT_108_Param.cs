/*
 * Describes parameter 108 as one byte of eight bit flags. The constructor sets the name,
 * identifier, description and transfer mode inherited from CanFlagsParam1B, then adds one
 * CanFlag1B per bit to Flags. Every flag is built over the same Data property, so a change made
 * through one flag goes through Data and is seen by the others.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd
{
    /// <summary>
    /// Панель СД ->  Панель Управления
    /// </summary>

    #region VGH_COMM_VOLT_108_Param
    internal class VGH_COMM_VOLT_108_Param : CanFlagsParam1B
	{
		public VGH_COMM_VOLT_108_Param()
		{
			Name = "VGH_COMM_VOLT_108";
			Id = 108;
			Description = "Напряжения";
			TransferMode = TransferMode.TxOD;
			// The lambdas capture this, so each flag reads Data at the moment it is asked and
			// writes back through the Data setter. Bit then picks B0 for this flag and on up to B7
			// for the last one, so all eight bits of the byte are used.
			Flags.Add(_2_5VR_OofR 	= new CanFlag1B(() => Data, (u) => Data = u) { Name = "_2_5VR_OofR",	Description = "", Bit = Bits.B0 });
			Flags.Add(_3_3V_OofR 	= new CanFlag1B(() => Data, (u) => Data = u) { Name = "_3_3V_OofR", 	Description = "", Bit = Bits.B1 });
			Flags.Add(_5VR_OofR 	= new CanFlag1B(() => Data, (u) => Data = u) { Name = "_5VR_OofR", 		Description = "", Bit = Bits.B2 });
			Flags.Add(_5V_OofR 		= new CanFlag1B(() => Data, (u) => Data = u) { Name = "_5V_OofR", 		Description = "", Bit = Bits.B3 });
			Flags.Add(_5_2V_OofR 	= new CanFlag1B(() => Data, (u) => Data  = u) { Name = "_5_2V_OofR", 	Description = "", Bit = Bits.B4 });
			Flags.Add(_12V_OofR 	= new CanFlag1B(() => Data, (u) => Data = u) { Name = "_12V_OofR", 		Description = "", Bit = Bits.B5 });
			Flags.Add(_24V1_OofR 	= new CanFlag1B(() => Data, (u) => Data = u) { Name = "_24V1_OofR", 	Description = "", Bit = Bits.B6 });
			Flags.Add(_24V2_OofR 	= new CanFlag1B(() => Data, (u) => Data = u) { Name = "_24V2_OofR", 	Description = "", Bit = Bits.B7 });

		}

		public CanFlag1B _2_5VR_OofR  { get; }
		public CanFlag1B _3_3V_OofR   { get; }
		public CanFlag1B _5VR_OofR    { get; }
		public CanFlag1B _5V_OofR     { get; }
		public CanFlag1B _5_2V_OofR   { get; }
		public CanFlag1B _12V_OofR    { get; }
		public CanFlag1B _24V1_OofR   { get; }
		public CanFlag1B _24V2_OofR   { get; }


	}
    #endregion VGH_COMM_VOLT_108_Param
}
