/*
 * Declares parameter 92, the out-of-tolerance word, as ten flags over one Data value. Five
 * temperature flags sit at B0 to B4, VacuumOk at B7, and four gas flags at B8 to B11. Every flag
 * reads and writes Data through lambdas bound to this object, so changing one bit works on the
 * parent's current value.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;
/// <summary>
/// Параметры вне допуска
/// </summary>
internal class VGH_TOLERANCE_92_Param : CanFlagsParam1B
{
    public VGH_TOLERANCE_92_Param()
    {
        Name = "VGH_TOLERANCE_92";
        Id = 92;
        Description = "Параметры вне допуска";
        TransferMode = TransferMode.Tx;
        Flags.Add(tlTemp = new (() => Data, u => Data = u) { Name = "tlTemp", Description = "", Bit = Bits.B0 });
        Flags.Add(isTemp = new (() => Data, u => Data = u) { Name = "isTemp", Description = "", Bit = Bits.B1 });
        Flags.Add(q1Temp = new (() => Data, u => Data = u) { Name = "q1Temp", Description = "", Bit = Bits.B2 });
        Flags.Add(q2Temp = new (() => Data, u => Data = u) { Name = "q2Temp", Description = "", Bit = Bits.B3 });
        Flags.Add(resTemp = new (() => Data, u => Data = u) { Name = "resTemp", Description = "", Bit = Bits.B4 });
        // Bits B5 and B6 get no flag, so from here on a flag's index in Flags lags its bit number
        // by two; for example, index 5 is B7 and index 9 is B11.
        Flags.Add(VacuumOk = new (() => Data, u => Data = u) { Name = "VacuumOk", Description = "", Bit = Bits.B7 });
        Flags.Add(ciGas = new (() => Data, u => Data = u) { Name = "ciGas", Description = "", Bit = Bits.B8 });
        Flags.Add(ccGas = new (() => Data, u => Data = u) { Name = "ccGas", Description = "", Bit = Bits.B9 });
        Flags.Add(res3Gas = new (() => Data, u => Data = u) { Name = "res3Gas", Description = "", Bit = Bits.B10 });
        Flags.Add(res4Gas = new (() => Data, u => Data = u) { Name = "res4Gas", Description = "", Bit = Bits.B11 });
    }

    public CanFlag1B tlTemp { get; }
    public CanFlag1B isTemp { get; }
    public CanFlag1B q1Temp { get; }
    public CanFlag1B q2Temp { get; }
    public CanFlag1B resTemp { get; }
    public CanFlag1B VacuumOk { get; }
    public CanFlag1B ciGas { get; }
    public CanFlag1B ccGas { get; }
    public CanFlag1B res3Gas { get; }
    public CanFlag1B res4Gas { get; }
}
