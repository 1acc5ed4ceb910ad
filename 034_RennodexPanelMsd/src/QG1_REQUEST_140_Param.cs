/*
 * Defines request parameter 140 with four flags (version, _params, rx_errors and tx_errors) placed
 * on bits B0 to B3 of the single Data value.
 */
using Rennodex.Panel.MSD.Model;

namespace Rennodex.Panel.Msd;

internal class QG1_REQUEST_140_Param: CanFlagsParam1B
{
    public QG1_REQUEST_140_Param()
    {
        Name = "QG1_REQUEST_140";
        Id = 140u;
        Description = "Запрос опознавания/состояния";
        TransferMode = TransferMode.Rx;

        // Each assignment inside Add sets the get-only property and registers that same instance
        // in Flags, so the property and the Flags entry are one object.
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
