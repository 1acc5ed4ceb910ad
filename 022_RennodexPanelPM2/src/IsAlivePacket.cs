/*
 * Packet with id 0 and an empty body. Its MaxLength is measured once, from a fresh instance, when
 * the type is first initialized.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using System;

namespace Rennodex.Panel.PM2;

internal class IsAlivePacket : NotifyPropertyChanged, IPacket<byte>

{
    private const byte Id = 0;
    public event EventHandler? Updated;

    void IBinarySerializable.Serialize(Wrapper wrapper)
    {
    }

    byte IPacket<byte>.Id
    { get { return Id; } }

    byte IPacket<byte>.MaxLength
    { get { return MaxLength; } }

    private static readonly byte MaxLength =
        new Lazy<byte>(() => new IsAlivePacket().Length()).Value;
}
