/*
 * Defines the parameter with Id 0x007F (127, matching the Name) as nine one-bit flags on bits B0
 * through B8 of the inherited Data value. Each flag gets lambdas that read and write Data on this
 * instance, so setting one flag changes only its Bit within the shared word. Flags are kept both
 * in the Flags collection and in get-only properties assigned during construction.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd
{
    internal class VGH_VAC_WRN_127_Param : CanFlagsParam1B
    {
        public VGH_VAC_WRN_127_Param()
        {
            Name = "VGH_VAC_WRN_127";
            Id = 0x007Fu;
            Description = "предупреждения по вакууму";

            TransferMode = TransferMode.TxOD;

            // Bits come in pairs per P group: fail, then timer, for P1 on B0 and B1, then the same
            // two for P2 on B2 and B3.
            Flags.Add(P1_fail = new CanFlag1B(() => Data, u => Data = u) { Name = nameof(P1_fail), Description = "бит ошибки в слове состояния ТМН", Bit = Bits.B0 });
            Flags.Add(P1_timer = new CanFlag1B(() => Data, u => Data = u) { Name = nameof(P1_timer), Description = "таймаут по времени разгона до 80%", Bit = Bits.B1 });
            Flags.Add(P2_fail = new CanFlag1B(() => Data, u => Data = u) { Name = nameof(P2_fail), Description = "бит ошибки в слове состояния ТМН", Bit = Bits.B2 });
            Flags.Add(P2_timer = new CanFlag1B(() => Data, u => Data = u) { Name = nameof(P2_timer), Description = "таймаут по времени разгона до 80%", Bit = Bits.B3 });
            Flags.Add(cg1OofR = new CanFlag1B(() => Data, u => Data = u) { Name = nameof(cg1OofR), Description = "показания конвектрона вне диапазона измерения", Bit = Bits.B4 });
            Flags.Add(cg2OofR = new CanFlag1B(() => Data, u => Data = u) { Name = nameof(cg2OofR), Description = "", Bit = Bits.B5 });
            Flags.Add(igOofR = new CanFlag1B(() => Data, u => Data = u) { Name = nameof(igOofR), Description = "показания глубокого вакуума вне диапазона измерения", Bit = Bits.B6 });
            Flags.Add(leak = new CanFlag1B(() => Data, u => Data = u) { Name = nameof(leak), Description = "утечка (потеря вакуума)", Bit = Bits.B7 });
            Flags.Add(fwTimeOver = new CanFlag1B(() => Data, u => Data = u) { Name = nameof(fwTimeOver), Description = "", Bit = Bits.B8 });
        }

        /// <summary>
        /// Each property is assigned only in the constructor and refers to the same object as its
        /// Flags entry.
        /// </summary>
        public CanFlag1B P1_fail { get; }
        public CanFlag1B P1_timer { get; }
        public CanFlag1B P2_fail { get; }
        public CanFlag1B P2_timer { get; }
        public CanFlag1B cg1OofR { get; }
        public CanFlag1B cg2OofR { get; }
        public CanFlag1B igOofR { get; }
        public CanFlag1B leak { get; }
        public CanFlag1B fwTimeOver { get; }
    }
}
