 /*
  * Collects confirmations, each a packet id paired with an index, from packet 0x5E. Serialize
  * clears the list, then reads id and index byte pairs until an id of zero arrives, and keeps that
  * terminating pair in the list as well. Confirmations returns a snapshot array, so callers cannot
  * change the internal list.
  */
 using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.Plugin.Common;

namespace Rennodex.Panel.PM2;

public class Confirmation
{
    public byte PacketId { get; set; }

    public byte Index { get; set; }
}

public class ConfirmationPacket : NotifyPropertyChanged, IPacket<byte>, IBinarySerializable
{
    private const byte Id = 0x5E;
    
    private static readonly byte MaxLength = new Lazy<byte>(() => new ConfigPacket().Length()).Value;

    private readonly List<Confirmation> _confirmations = new () { new Confirmation() };

    public void Serialize(Wrapper wrapper)
    {
        var packetId = (byte)255;
        _confirmations.Clear();

        while (packetId != 0)
        {
            wrapper.AsByte(() => packetId, b => packetId = b);
            // A new Confirmation for each pair lets the index lambda fill that object alone.
            var confirmation = new Confirmation { PacketId = packetId };
            wrapper.AsByte(() => confirmation.Index, b => confirmation.Index = b);
            _confirmations.Add(confirmation);
        }

        if (wrapper is ReaderWrapper)
        {
            PacketHelper.RaiseUpdated(Updated, this);
        }
    }

    byte IPacket<byte>.Id => Id;

    byte IPacket<byte>.MaxLength => MaxLength;

    public new event EventHandler Updated;
    
    public IEnumerable<Confirmation> Confirmations => _confirmations.ToArray();
}
