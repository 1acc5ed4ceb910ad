/*
 * Describes parameter 111 as six flags over one shared Data value. The five numbered channels CH1_
 * to CH5_ sit on bits B0 to B4, followed by PSTS on B5.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd
{
    /// <summary>
    /// Панель СД ->  Панель управления
    /// </summary>

    #region VGH_PLUG_TEMP_111_Param
    internal class VGH_PLUG_TEMP_111_Param : CanFlagsParam1B
	{
		public VGH_PLUG_TEMP_111_Param()
		{
			Name = "VGH_PLUG_TEMP_111";
			Id = 111;
			Description = "термостаты";
			TransferMode = TransferMode.TxOD;
			Flags.Add(CH1_ 	= new CanFlag1B(() => Data, (u) => Data  	= u) { Name = "CH1_", 	Description = "", Bit = Bits.B0 });
			Flags.Add(CH2_ 	= new CanFlag1B(() => Data, (u) => Data 	= u) { Name = "CH2_", 	Description = "", Bit = Bits.B1 });
			Flags.Add(CH3_ 	= new CanFlag1B(() => Data, (u) => Data 	= u) { Name = "CH3_", 	Description = "", Bit = Bits.B2 });
			Flags.Add(CH4_ 	= new CanFlag1B(() => Data, (u) => Data  	= u) { Name = "CH4_", 	Description = "", Bit = Bits.B3 });
			Flags.Add(CH5_ 	= new CanFlag1B(() => Data, (u) => Data 	= u) { Name = "CH5_", 	Description = "", Bit = Bits.B4 });
			// PSTS comes after the channels in Flags and uses the next bit, B5. Its description
			// string contains a line break character.
			Flags.Add(PSTS	= new CanFlag1B (() => Data, (u) => Data  	= u) { Name = "PSTS", 	Description = "u0102:\nДатчик температуры блока питания", Bit = Bits.B5 });

		}

		public CanFlag1B CH1_ { get; }
		public CanFlag1B CH2_ { get; }
		public CanFlag1B CH3_ { get; }
		public CanFlag1B CH4_ { get; }
		public CanFlag1B CH5_ { get; }
		public CanFlag1B PSTS { get; }



	}
    #endregion VGH_PLUG_TEMP_111_Param
}
