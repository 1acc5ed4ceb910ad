/*
 * Sets up a one-byte Tx flags parameter for alarm flags, with Id 0xa (10 in decimal, as in the
 * class name).
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class QG1_ALARMS_10_Param : CanFlagsParam1B
{
    public QG1_ALARMS_10_Param()
    {
        Name = "QG1_ALARMS_10";
        Id = 0xa;
        Description = "Флаги аварий";
        TransferMode = TransferMode.Tx;
        
        // RF_over sits on bit B0 and DC_over on B1, and both are bound to this parameter's Data.
        this.Flags.Add(RF_over = new CanFlag1B(() => Data, u => Data = u) { Name = "RF_over", Description = "", Bit = Bits.B0 });this.Flags.Add(DC_over = new CanFlag1B(() => Data, u => Data = u) { Name = "DC_over", Description = "", Bit = Bits.B1 });
    }
    public CanFlag1B RF_over { get; }
    public CanFlag1B DC_over { get; }
}
