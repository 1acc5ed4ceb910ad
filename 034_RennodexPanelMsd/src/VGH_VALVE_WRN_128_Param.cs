/*
 * Defines the parameter with Id 0x0080 (128, matching the Name) as eight one-bit flags that cover
 * bits B0 through B7 of the inherited Data value with no gaps. Each CanFlag1B reads and writes
 * Data on this instance through its lambdas. Each flag is reachable both from the Flags collection
 * and from a get-only property assigned in the constructor.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd
{
    internal class VGH_VALVE_WRN_128_Param : CanFlagsParam1B
    {
        public VGH_VALVE_WRN_128_Param()
        {
            Name = "VGH_VALVE_WRN_128";
            Id = 0x0080u;
            Description = "предупреждения по клапанам";

            TransferMode = TransferMode.TxOD;

            // Flags are added in ascending bit order, so for this parameter a flag's position in
            // Flags equals its bit number, from 0 through 7.
            Flags.Add(ci1_ = new CanFlag1B(() => Data, u => Data = u) { Name = nameof(ci1_), Description = "ошибка клапана химионизации", Bit = Bits.B0 });
            Flags.Add(ci2_ = new CanFlag1B(() => Data, u => Data = u) { Name = nameof(ci2_), Description = "", Bit = Bits.B1 });
            Flags.Add(ci3_ = new CanFlag1B(() => Data, u => Data = u) { Name = nameof(ci3_), Description = "", Bit = Bits.B2 });
            Flags.Add(vi = new CanFlag1B(() => Data, u => Data = u) { Name = nameof(vi), Description = "vac interlock", Bit = Bits.B3 });
            Flags.Add(cg1_ = new CanFlag1B(() => Data, u => Data = u) { Name = nameof(cg1_), Description = "калибр газ 1кл", Bit = Bits.B4 });
            Flags.Add(cg2_ = new CanFlag1B(() => Data, u => Data = u) { Name = nameof(cg2_), Description = "", Bit = Bits.B5 });
            Flags.Add(res1_ = new CanFlag1B(() => Data, u => Data = u) { Name = nameof(res1_), Description = "", Bit = Bits.B6 });
            Flags.Add(res2_ = new CanFlag1B(() => Data, u => Data = u) { Name = nameof(res2_), Description = "", Bit = Bits.B7 });
        }

        /// <summary>
        /// Each property holds the same object that was added to Flags.
        /// </summary>
        public CanFlag1B ci1_ { get; }
        public CanFlag1B ci2_ { get; }
        public CanFlag1B ci3_ { get; }
        public CanFlag1B vi { get; }
        public CanFlag1B cg1_ { get; }
        public CanFlag1B cg2_ { get; }
        public CanFlag1B res1_ { get; }
        public CanFlag1B res2_ { get; }
    }
}
