/*
 * Describes parameter 106, a set of voltage error flags, as a CanFlagsParam1B with seven flags on
 * bits B0 through B6, and no flag here uses B7. As in the other parameters, each flag is kept in
 * Flags and in its own property, and it reaches Data through lambdas on this instance.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

// Ошибки напряжений
internal class VGH_VOLT_ERR_106_Param : CanFlagsParam1B
{
    public VGH_VOLT_ERR_106_Param()
    {
        Name = "VGH_VOLT_ERR_106";
        Id = 106;
        Description = "Напряжения";
        TransferMode = TransferMode.TxOD;

        // The names start with an underscore because a C# identifier cannot begin with a digit.
        // Each Name string matches its property name exactly.
        Flags.Add(_2_5VR_OofR = new CanFlag1B(() => Data, u => Data = u) { Name = "_2_5VR_OofR", Description = "", Bit = Bits.B0 });
        Flags.Add(_3_3V_OofR = new CanFlag1B(() => Data, u => Data = u) { Name = "_3_3V_OofR", Description = "", Bit = Bits.B1 });
        Flags.Add(_5VR_OofR = new CanFlag1B(() => Data, u => Data = u) { Name = "_5VR_OofR", Description = "", Bit = Bits.B2 });
        Flags.Add(_5V_OofR = new CanFlag1B(() => Data, u => Data = u) { Name = "_5V_OofR", Description = "", Bit = Bits.B3 });
        Flags.Add(_5_2V_OofR = new CanFlag1B(() => Data, u => Data = u) { Name = "_5_2V_OofR", Description = "", Bit = Bits.B4 });
        Flags.Add(_12V_OofR = new CanFlag1B(() => Data, u => Data = u) { Name = "_12V_OofR", Description = "", Bit = Bits.B5 });
        Flags.Add(_24V1_OofR = new CanFlag1B(() => Data, u => Data = u) { Name = "_24V1_OofR", Description = "", Bit = Bits.B6 });
    }

    #region MSD Flags

    public CanFlag1B _2_5VR_OofR { get; }
    public CanFlag1B _3_3V_OofR { get; }
    public CanFlag1B _5VR_OofR { get; }
    public CanFlag1B _5V_OofR { get; }
    public CanFlag1B _5_2V_OofR { get; }
    public CanFlag1B _12V_OofR { get; }
    public CanFlag1B _24V1_OofR { get; }

    #endregion

}
