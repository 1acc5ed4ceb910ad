/*
 * Mirrors parameter 141 at Id 161, twenty higher, with polarity on bit B0 and DC_on on bit B1.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class QG2_START_PREP_161_Param: CanFlagsParam1B
{
    public QG2_START_PREP_161_Param()
    {
        Name = "QG2_START_PREP_161";
        Id = 161u;
        Description = "Пакет начала подготовки к скану";
        TransferMode = TransferMode.Rx;

        // The closures read and write Data directly, so both flags always reflect the current
        // shared value.
        Flags.Add(polarity = new CanFlag1B(() => Data, u => { Data = u; }) { Name = "polarity", Description = "", Bit = Bits.B0 });
        Flags.Add(DC_on = new CanFlag1B(() => Data, u => { Data = u; }) { Name = "DC_on", Description = "", Bit = Bits.B1 });
    }

        public CanFlag1B polarity { get; }
        public CanFlag1B DC_on { get; }

}
