/*
 * Describes parameter 94 as a set of named bit flags over one shared Data value. There is one flag
 * per supply rail, from +3.3 V standby to +48 V, and together they fill bits B0 through B7 with
 * none skipped. Each flag is built with a getter and a setter lambda bound to this object's Data.
 * Reading or changing a flag therefore goes through the parent's current value each time.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;
/// <summary>
/// Предупреждения о напряжения вне нормы
/// </summary>
internal class POWER_WARNINGS_94_Param : CanFlagsParam1B
{
    public POWER_WARNINGS_94_Param()
    {
        Name = "POWER_WARNINGS_94";
        Id = 94;
        Description = "Предупреждения о напряжения вне нормы";
        TransferMode = TransferMode.Tx;
        // Each assignment both sets the get-only property and adds that same instance to Flags, so
        // the property and the list entry are one object.
        Flags.Add(plus_3_3VSB = new (() => Data, u => Data = u) { Name = "plus_3_3VSB", Description = "", Bit = Bits.B0 });
        Flags.Add(plus_5VSB = new (() => Data, u => Data = u) { Name = "plus_5VSB", Description = "", Bit = Bits.B1 });
        Flags.Add(plus_5V = new (() => Data, u => Data = u) { Name = "plus_5V", Description = "", Bit = Bits.B2 });
        Flags.Add(plus_12V = new (() => Data, u => Data = u) { Name = "plus_12V", Description = "", Bit = Bits.B3 });
        Flags.Add(plus_15V = new (() => Data, u => Data = u) { Name = "plus_15V", Description = "", Bit = Bits.B4 });
        Flags.Add(minus_15V = new (() => Data, u => Data = u) { Name = "minus_15V", Description = "", Bit = Bits.B5 });
        Flags.Add(plus_24V = new (() => Data, u => Data = u) { Name = "plus_24V", Description = "", Bit = Bits.B6 });
        Flags.Add(plus_48V = new (() => Data, u => Data = u) { Name = "plus_48V", Description = "", Bit = Bits.B7 });
    }

    public CanFlag1B plus_3_3VSB { get; }
    public CanFlag1B plus_5VSB { get; }
    public CanFlag1B plus_5V { get; }
    public CanFlag1B plus_12V { get; }
    public CanFlag1B plus_15V { get; }
    public CanFlag1B minus_15V { get; }
    public CanFlag1B plus_24V { get; }
    public CanFlag1B plus_48V { get; }
}
