using System;

namespace Rennodex.ModBus;

/// <summary>
/// One ModBus read or write request of a master: the unit it is addressed to, the first register
/// and the register count, the data (read: filled by the handler; write: given by the master,
/// two bytes per register, high byte first) and the exception code of the answer (0 = none,
/// see <see cref="ModBusException"/>).
/// </summary>
public class ModBusReadWriteEventArgs : EventArgs
{
    public ModBusReadWriteEventArgs()
    {
    }

    public ModBusReadWriteEventArgs(byte modBusException, ushort address, ushort quantity, byte[] dataBytes)
    {
        ModBusException = modBusException;
        Address = address;
        Quantity = quantity;
        DataBytes = dataBytes;
    }

    public byte DeviceId { get; set; }

    public ushort Address { get; set; }

    public ushort Quantity { get; set; }

    public byte[] DataBytes { get; set; }

    public byte ModBusException { get; set; }

    /// <summary>
    /// Hands the answer (data and exception code) to the request it was made for.
    /// </summary>
    public void CopyTo(ModBusReadWriteEventArgs target)
    {
        target.DataBytes = DataBytes;
        target.ModBusException = ModBusException;
    }
}
