/*
 * Mirrors alarm-reset parameter 150 at Id 170, twenty higher, with the same RF_over and DC_over
 * flags on bits B0 and B1.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class QG2_CLR_ALARMS_170_Param: CanFlagsParam1B
{
    public QG2_CLR_ALARMS_170_Param()
    {
        Name = "QG2_CLR_ALARMS_170";
        Id = 170u;
        Description = "Сброс аварий";
        TransferMode = TransferMode.Rx;

        // Both closures capture this, so the two flags share one Data value and a write through
        // either is seen by the other.
        Flags.Add(RF_over = new CanFlag1B(() => Data, u => { Data = u; }) { Name = "RF_over", Description = "", Bit = Bits.B0 });
        Flags.Add(DC_over = new CanFlag1B(() => Data, u => { Data = u; }) { Name = "DC_over", Description = "", Bit = Bits.B1 });
    }

        public CanFlag1B RF_over { get; }
        public CanFlag1B DC_over { get; }

}
