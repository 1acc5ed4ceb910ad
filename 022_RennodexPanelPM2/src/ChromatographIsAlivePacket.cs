/*
 * Carries one unsigned 32-bit Seconds value for packet 0x7F. Its maximum length is fixed, so it is
 * measured once from a default instance.
 */
using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2;

internal class ChromatographIsAlivePacket : NotifyPropertyChanged, IPacket<byte>
{
    /// <summary>
    /// Lazy&lt;byte&gt;.Value is read at once in the static initializer, so the measurement runs
    /// during type initialization.
    /// </summary>
    private static readonly byte MaxLength = new Lazy<byte>(() => new ChromatographIsAlivePacket().Length()).Value;

    private const byte Id = 0x7F;

    void IBinarySerializable.Serialize(Wrapper wrapper)
    {
        wrapper.AsUInt32(() => Seconds, s => Seconds = s);
    }

    byte IPacket<byte>.Id => Id;
    byte IPacket<byte>.MaxLength => MaxLength;

    public event EventHandler Updated;

    private uint _seconds;

    public uint Seconds
    {
        get { return _seconds; }
        set { SetProperty(ref _seconds, value); }
    }
}
