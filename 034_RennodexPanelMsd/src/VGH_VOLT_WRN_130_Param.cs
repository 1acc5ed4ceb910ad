/*
 * Defines the parameter with Id 0x0082 (130, matching the Name) as seven one-bit flags on bits B0
 * through B6 of the inherited Data value, leaving B7 and above without a flag. Every flag reads
 * and writes Data on this instance through its lambdas. Each flag is held both in Flags and in a
 * get-only property set in the constructor.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd
{
    internal class VGH_VOLT_WRN_130_Param : CanFlagsParam1B
    {
        public VGH_VOLT_WRN_130_Param()
        {
            Name = "VGH_VOLT_WRN_130";
            Id = 0x0082u;
            Description = "предупреждения по напряжениям";

            TransferMode = TransferMode.TxOD;

            // A C# identifier cannot begin with a digit, so these names carry a leading
            // underscore. nameof passes that underscored text on unchanged as each flag's Name.
            Flags.Add(_2_5VR_OofR = new CanFlag1B(() => Data, u => Data = u) { Name = nameof(_2_5VR_OofR), Description = "", Bit = Bits.B0 });
            Flags.Add(_3_3V_OofR = new CanFlag1B(() => Data, u => Data = u) { Name = nameof(_3_3V_OofR), Description = "", Bit = Bits.B1 });
            Flags.Add(_5VR_OofR = new CanFlag1B(() => Data, u => Data = u) { Name = nameof(_5VR_OofR), Description = "", Bit = Bits.B2 });
            Flags.Add(_5V_OofR = new CanFlag1B(() => Data, u => Data = u) { Name = nameof(_5V_OofR), Description = "", Bit = Bits.B3 });
            Flags.Add(_5_2V_OofR = new CanFlag1B(() => Data, u => Data = u) { Name = nameof(_5_2V_OofR), Description = "", Bit = Bits.B4 });
            Flags.Add(_12V_OofR = new CanFlag1B(() => Data, u => Data = u) { Name = nameof(_12V_OofR), Description = "", Bit = Bits.B5 });
            Flags.Add(_24V_OofR = new CanFlag1B(() => Data, u => Data = u) { Name = nameof(_24V_OofR), Description = "", Bit = Bits.B6 });
        }

        public CanFlag1B _2_5VR_OofR { get; }
        public CanFlag1B _3_3V_OofR { get; }
        public CanFlag1B _5VR_OofR { get; }
        public CanFlag1B _5V_OofR { get; }
        public CanFlag1B _5_2V_OofR { get; }
        public CanFlag1B _12V_OofR { get; }
        public CanFlag1B _24V_OofR { get; }
    }
}
