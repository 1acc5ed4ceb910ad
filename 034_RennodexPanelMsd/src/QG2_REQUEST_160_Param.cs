/*
 * Mirrors request parameter 140 at Id 160, twenty higher, with the same four flags (version,
 * _params, rx_errors, tx_errors) on bits B0 to B3.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class QG2_REQUEST_160_Param: CanFlagsParam1B
{
    public QG2_REQUEST_160_Param()
    {
        Name = "QG2_REQUEST_160";
        Id = 160u;
        Description = "Запрос опознавания/состояния";
        TransferMode = TransferMode.Rx;

        // Each assignment inside Add fills the get-only property and registers the same instance
        // in Flags, and every closure reads and writes this object's Data.
        Flags.Add(version = new CanFlag1B(() => Data, u => { Data = u; }) { Name = "version", Description = "", Bit = Bits.B0 });
        Flags.Add(_params = new CanFlag1B(() => Data, u => { Data = u; }) { Name = "_params", Description = "", Bit = Bits.B1 });
        Flags.Add(rx_errors = new CanFlag1B(() => Data, u => { Data = u; }) { Name = "rx_errors", Description = "", Bit = Bits.B2 });
        Flags.Add(tx_errors = new CanFlag1B(() => Data, u => { Data = u; }) { Name = "tx_errors", Description = "", Bit = Bits.B3 });
    }

        public CanFlag1B version { get; }
        public CanFlag1B _params { get; }
        public CanFlag1B rx_errors { get; }
        public CanFlag1B tx_errors { get; }

}
