/*
 * Defines alarm-reset parameter 150 with two flags, RF_over on bit B0 and DC_over on bit B1.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class QG1_CLR_ALARMS_150_Param: CanFlagsParam1B
{
    public QG1_CLR_ALARMS_150_Param()
    {
        Name = "QG1_CLR_ALARMS_150";
        Id = 150u;
        Description = "Сброс аварий";
        TransferMode = TransferMode.Rx;

        // Both closures capture this, so the two flags read and write one shared Data value rather
        // than separate copies.
        Flags.Add(RF_over = new CanFlag1B(() => Data, u => { Data = u; }) { Name = "RF_over", Description = "", Bit = Bits.B0 });
        Flags.Add(DC_over = new CanFlag1B(() => Data, u => { Data = u; }) { Name = "DC_over", Description = "", Bit = Bits.B1 });
    }

        public CanFlag1B RF_over { get; }
        public CanFlag1B DC_over { get; }

}
