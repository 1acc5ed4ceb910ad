/*
 * Declares parameter 93 as eight warning flags at B0 to B7 over one shared Data value. It has the
 * same bit positions and mostly the same names as parameter 91's fatal errors. Flags are added in
 * bit order, so index and bit number coincide here.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;
/// <summary>
/// Предупреждения 
/// </summary>
internal class VGH_WARNINGS_93_Param : CanFlagsParam1B
{
    public VGH_WARNINGS_93_Param()
    {
        Name = "VGH_WARNINGS_93";
        Id = 93;
        Description = "Предупреждения ";
        TransferMode = TransferMode.Tx;
        // Only temp carries a non-empty Description; the other seven flags have an empty string.
        Flags.Add(temp = new (() => Data, u => Data = u) { Name = "temp", Description = "проблемы с шиной CAN", Bit = Bits.B0 });
        Flags.Add(gas = new (() => Data, u => Data = u) { Name = "gas", Description = "", Bit = Bits.B1 });
        // fan3_ keeps its trailing underscore in both the property and the Name string, so a
        // lookup by name must use it exactly.
        Flags.Add(fan3_ = new (() => Data, u => Data = u) { Name = "fan3_", Description = "", Bit = Bits.B2 });
        Flags.Add(valve = new (() => Data, u => Data = u) { Name = "valve", Description = "", Bit = Bits.B3 });
        Flags.Add(vac = new (() => Data, u => Data = u) { Name = "vac", Description = "", Bit = Bits.B4 });
        Flags.Add(comm = new (() => Data, u => Data = u) { Name = "comm", Description = "", Bit = Bits.B5 });
        Flags.Add(voltage = new (() => Data, u => Data = u) { Name = "voltage", Description = "", Bit = Bits.B6 });
        Flags.Add(DiagTemp = new (() => Data, u => Data = u) { Name = "DiagTemp", Description = "", Bit = Bits.B7 });
    }

    public CanFlag1B temp { get; }
    public CanFlag1B gas { get; }
    public CanFlag1B fan3_ { get; }
    public CanFlag1B valve { get; }
    public CanFlag1B vac { get; }
    public CanFlag1B comm { get; }
    public CanFlag1B voltage { get; }
    public CanFlag1B DiagTemp { get; }
}
