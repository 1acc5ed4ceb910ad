/*
 * Exchanges raw bytes with peripherals addressed by a Param, reports lost peripherals, and gives
 * inlet and start channel counts.
 */
using System;

namespace Rennodex.Panel.Common
{
    public interface IPeripheralSupport : IInstrument2
    {
        event Action<IPeripheralSupport, Param, byte[]> PeripheralDataReceived;
        event Action<IPeripheralSupport, Param> PeripheralLost;
        void SendDataToPeripheral(Param param, byte[] data);

        int InletsCount { get; }
        int StartChannelsCount { get; }
    }
}
