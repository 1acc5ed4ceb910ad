/*
 * Shared base for packets: subclasses supply the P and C header bytes, may replace the default M
 * of 0x72, and implement Serialize, while this class exposes them through explicit IPacket members
 * and owns the Updated event.
 */
using System;

using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.MelsaNia.Helpers;

namespace Rennodex.Panel.MelsaNia;

public abstract class PacketBase : NotifyPropertyChanged, IPacket, IBinarySerializable
{
    protected virtual byte M { get; } = 0x72;

    protected abstract byte P { get; }

    protected abstract byte C { get; }

    public abstract void Serialize(Wrapper wrapper);


    byte IPacket.M => M;

    byte IPacket.P => P;

    byte IPacket.C => C;

    byte IPacket.MaxLength => this.Length();

    public event EventHandler? Updated;

    protected bool SetProperty_NetCore<T>(ref T value, T newValue, string property) => SetProperty(ref value, newValue, property);

    protected virtual void RaiseUpdated()
    {
        var tmp = Updated;

        tmp?.Invoke(this, EventArgs.Empty);
    }
}
