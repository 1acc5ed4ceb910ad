/*
 * Declares parameter 91 as eight per-module fatal error bits, B0 to B7, each a flag that reads and
 * writes this object's Data through captured lambdas. The names and bit positions match parameter
 * 93's warnings, except for fan3_ and the DiagTemp capitalisation.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;
/// <summary>
/// Ошибки по модулям
/// </summary>
internal class VGH_ERR_FATAL_91_Param : CanFlagsParam1B
{
    public VGH_ERR_FATAL_91_Param()
    {
        Name = "VGH_ERR_FATAL_91";
        Id = 91;
        Description = "Ошибки по модулям";
        TransferMode = TransferMode.Tx;
        // Flags are added in bit order with no gaps, so a flag's index in Flags equals its bit
        // number; for example, index 2 is fan at B2.
        Flags.Add(temp = new (() => Data, u => Data = u) { Name = "temp", Description = "", Bit = Bits.B0 });
        Flags.Add(gas = new (() => Data, u => Data = u) { Name = "gas", Description = "", Bit = Bits.B1 });
        Flags.Add(fan = new (() => Data, u => Data = u) { Name = "fan", Description = "", Bit = Bits.B2 });
        Flags.Add(valve = new (() => Data, u => Data = u) { Name = "valve", Description = "", Bit = Bits.B3 });
        Flags.Add(vac = new (() => Data, u => Data = u) { Name = "vac", Description = "", Bit = Bits.B4 });
        Flags.Add(comm = new (() => Data, u => Data = u) { Name = "comm", Description = "", Bit = Bits.B5 });
        Flags.Add(voltage = new (() => Data, u => Data = u) { Name = "voltage", Description = "", Bit = Bits.B6 });
        Flags.Add(diagTemp = new (() => Data, u => Data = u) { Name = "diagTemp", Description = "", Bit = Bits.B7 });
    }

    public CanFlag1B temp { get; }
    public CanFlag1B gas { get; }
    public CanFlag1B fan { get; }
    public CanFlag1B valve { get; }
    public CanFlag1B vac { get; }
    public CanFlag1B comm { get; }
    public CanFlag1B voltage { get; }
    public CanFlag1B diagTemp { get; }
}
