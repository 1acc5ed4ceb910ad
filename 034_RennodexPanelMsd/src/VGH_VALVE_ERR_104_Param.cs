/*
 * Describes parameter 104, a set of valve error flags, as a CanFlagsParam1B. Its constructor
 * registers eight flags that cover bits B0 through B7 with no gaps. Each flag is stored both in
 * Flags and in its own property. All of them read and write the shared Data through lambdas bound
 * to this instance.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

// Ошибки клапанов
internal class VGH_VALVE_ERR_104_Param : CanFlagsParam1B
{
    public VGH_VALVE_ERR_104_Param()
    {
        Name = "VGH_VALVE_ERR_104";
        Id = 104;
        Description = "Клапаны";
        TransferMode = TransferMode.TxOD;

        Flags.Add(ci1_ = new CanFlag1B(() => Data, u => Data = u) { Name = "ci1_", Description = "ошибка клапана химионизации", Bit = Bits.B0 });
        Flags.Add(ci2_ = new CanFlag1B(() => Data, u => Data = u) { Name = "ci2_", Description = "", Bit = Bits.B1 });
        Flags.Add(ci3_ = new CanFlag1B(() => Data, u => Data = u) { Name = "ci3_", Description = "", Bit = Bits.B2 });
        
        // The vi flag sits between the ci and cg groups, so bit order does not follow the grouping
        // of the names.
        Flags.Add(vi = new CanFlag1B(() => Data, u => Data = u) { Name = "vi", Description = "vac interlock", Bit = Bits.B3 });
        
        Flags.Add(cg1_ = new CanFlag1B(() => Data, u => Data = u) { Name = "cg1_", Description = "калибр газ 1кл", Bit = Bits.B4 });
        Flags.Add(cg2_ = new CanFlag1B(() => Data, u => Data = u) { Name = "cg2_", Description = "", Bit = Bits.B5 });
        
        // res1_ and res2_ take B6 and B7. They are registered like the others, so they appear in
        // Flags even though their descriptions are empty.
        Flags.Add(res1_ = new CanFlag1B(() => Data, u => Data = u) { Name = "res1_", Description = "", Bit = Bits.B6 });
        Flags.Add(res2_ = new CanFlag1B(() => Data, u => Data = u) { Name = "res2_", Description = "", Bit = Bits.B7 });
    }

    #region MSD Flags

    public CanFlag1B ci1_ { get; } // ошибка клапана химионизации
    public CanFlag1B ci2_ { get; }
    public CanFlag1B ci3_ { get; }

    public CanFlag1B vi { get; } // vac interlock 

    public CanFlag1B cg1_ { get; } // калибр газ 1кл
    public CanFlag1B cg2_ { get; }

    public CanFlag1B res1_ { get; }
    public CanFlag1B res2_ { get; }

    #endregion
}
