/*
 * Defines the voltage-fault flags as a one-byte Tx flags parameter with three named bits. Its Id
 * 0x31 is 49 in decimal, the same number as the class name's suffix.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class FCTRL_ERROR_VOLTAGE_49_Param : CanFlagsParam1B
{
    public FCTRL_ERROR_VOLTAGE_49_Param()
    {
        Name = "FCTRL_ERROR_VOLTAGE_49";
        Id = 0x31;
        Description = "Аварии напряжений";
        TransferMode = TransferMode.Tx;
        
        // The three flags read and write this parameter's own Data through the lambdas, on bits
        // B0, B1 and B2 in order.
        this.Flags.Add(pwr15v = new CanFlag1B(() => Data, u => Data = u) { Name = "pwr15v", Description = "", Bit = Bits.B0 });this.Flags.Add(pwr24v = new CanFlag1B(() => Data, u => Data = u) { Name = "pwr24v", Description = "", Bit = Bits.B1 });this.Flags.Add(pwrn15v = new CanFlag1B(() => Data, u => Data = u) { Name = "pwrn15v", Description = "", Bit = Bits.B2 });
    }
    public CanFlag1B pwr15v { get; }
    public CanFlag1B pwr24v { get; }
    public CanFlag1B pwrn15v { get; }
}
