/*
 * One peripheral tied to a data Param and a start channel, with byte read and write and a receive
 * event.
 */
using System;

namespace Rennodex.Panel.Common
{
    public interface IPeripheralUnit
    {
        Param DataParam { get; }
        string DeviceName { get; set; }

        int StartChannel { get; }

        event Action<IPeripheralUnit, byte[]> DataReceived;

        byte[] ReadData();
        void WriteData(byte[] data);
    }
}
