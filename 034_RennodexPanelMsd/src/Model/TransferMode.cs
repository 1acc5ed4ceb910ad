/*
 * Four flags, each on its own bit, so they combine with OR.
 */
using System;

namespace Rennodex.Panel.MSD.Model
{
    [Flags]
    public enum TransferMode
    {
        Rx = 0x0001,
        RxReq = 0x0002,
        Tx = 0x0004,
        TxOD = 0x0008,
    }
}
