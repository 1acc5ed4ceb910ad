/*
 * Transmitter sector frame with id 0xF0: a 16-bit sector number followed by SectorData. The
 * current length of SectorData (200 bytes by default) fixes the body size. Reading replaces both
 * properties through their setters.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using System;

namespace Rennodex.Panel.PM2;

internal class TransmitterSectorQueryPacket : NotifyPropertyChanged, IPacket<byte>
{
    private const byte ID = 0xF0;

    public void Serialize(Wrapper wrapper)
    {
        wrapper.AsUInt16(() => SectorNumber, obj => { SectorNumber = obj; });
        wrapper.AsBytes(SectorData.Length, () => SectorData, bytes => { SectorData = bytes; });
    }

    public byte Id => ID;
    /// <summary>
    /// SetProperty reports changes under these static names, and every instance shares them.
    /// </summary>
    public static string SectorNumberPropertyName = nameof(SectorNumber);
    public static string SectorDataPropertyName = nameof(SectorData);

    public ushort SectorNumber { get => _SectorNumber; set => SetProperty(ref _SectorNumber, value, SectorNumberPropertyName); }
    public byte[] SectorData { get => _SectorData; set => SetProperty(ref _SectorData, value, SectorDataPropertyName); }
    byte IPacket<byte>.MaxLength => MaxLength;
    /// <summary>
    /// Measured once from a fresh instance, so it reflects the default 200-byte SectorData.
    /// </summary>
    private static readonly byte MaxLength =
        new Lazy<byte>(() => new TransmitterSectorQueryPacket().Length()).Value;
    public event EventHandler? Updated;
    private ushort _SectorNumber;
    private byte[] _SectorData = new byte[0xC8];
}
