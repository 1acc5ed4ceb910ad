/*
 * Describes parameter 109 as six named bit flags over one shared Data value. They are added to
 * Flags in bit order, from B0 to B3 and then B6 and B7.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd
{
    /// <summary>
    /// Панель управления -> Панель СД
    /// </summary>

    #region VGH_MODE_109_Param
    internal class VGH_MODE_109_Param : CanFlagsParam1B
    {
        public VGH_MODE_109_Param()
        {
            Name = "VGH_MODE_109";
            Id = 109;
            Description = "Режим устройства";
            TransferMode = TransferMode.TxOD;
			Flags.Add(DebugMode 	= new CanFlag1B(() => Data, (u) => Data = u) { Name = "DebugMode", 	Description = "режим отладки",Bit = Bits.B0 });
			// By its description, P1_ignore_fail applies while the DebugMode bit is set. This
			// class keeps the two bits independent, so that dependency is left to whoever reads
			// them.
			Flags.Add(P1_ignore_fail = new CanFlag1B (() => Data, (u) => Data = u) { Name = "P1_ignore_fail",Description = "Игнорирование аварий ТМН при условии выставленного бита debug" , Bit = Bits.B1 } );
			Flags.Add(P2_ingore_fail = new CanFlag1B(() => Data, (u) => Data = u) { Name = "P2_ingore_fail",Description = "", Bit = Bits.B2 });
			Flags.Add(FwIgnore 		= new CanFlag1B(() => Data, (u) => Data = u) { Name = "FwIgnore",		Description = "", Bit = Bits.B3 });
			// Bits B4 and B5 are skipped, so no flag here reads or writes them. This flag and the
			// next address B6 and B7 of the same Data value.
			Flags.Add(soft_wd 		= new CanFlag1B(() => Data, (u) => Data = u) { Name = "soft_wd",		Description = "default 1 программный watchdog", Bit = Bits.B6 });
			Flags.Add(reconnDisable = new CanFlag1B (() => Data, (u) => Data = u) { Name = "reconnDisable",		Description = "default 1 разрешение переподключения к внетренним периферийным блокам ()АЦП идр.", Bit = Bits.B7 });

        }

		public CanFlag1B DebugMode	 { get; }
		public CanFlag1B P1_ignore_fail { get; }
		public CanFlag1B P2_ingore_fail { get; }
		public CanFlag1B FwIgnore { get; }
		public CanFlag1B soft_wd { get; }
		public CanFlag1B reconnDisable { get; }


    }

    #endregion VGH_MODE_109_Param
}
