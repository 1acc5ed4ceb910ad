/*
 * Sector frame with id 63: a 16-bit sector number followed by Data. The current length of Data
 * (128 bytes by default) fixes how many bytes are read or written. Reading replaces Number and
 * Data and then raises Updated.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using System;

namespace Rennodex.Panel.PM2;

internal class SectorPacket : NotifyPropertyChanged, IPacket<byte>
{
    private const byte Id = 63;

    public void Serialize(Wrapper wrapper)
    {
        wrapper.AsUInt16(() => Number, i => Number = i);
        wrapper.AsBytes(Data.Length, () => Data, bytes => Data = bytes);

        if (wrapper is ReaderWrapper)
        {

            Updated?.RaiseUpdated(this);
        }
    }

    byte IPacket<byte>.Id => Id;
    /// <summary>
    /// Measured from this instance on every access, so it follows the current Data length.
    /// </summary>
    public byte MaxLength => this.Length();

    public ushort Number { get => _number; set => SetProperty(ref _number, value); }
    public byte[] Data { get => _data; set => SetProperty(ref _data, value); }
    public event EventHandler? Updated;
    private byte[] _data = new byte[0x80];
    private ushort _number;
}
