 /*
  * Holds the periphery ids of six channels for packet 0x80, one byte per channel in channel order,
  * and raises Updated after a read. Channels start at the PeripheryId value of zero.
  */
 using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.Periphery.Common;
using Rennodex.Panel.Plugin.Common;

namespace Rennodex.Panel.PM2;

public class PeripheryConfigPacket : NotifyPropertyChanged, IPacket<byte>, IBinarySerializable
{
    private const byte Id = 0x80;
    
    private static readonly byte MaxLength = new Lazy<byte>(() => new PeripheryConfigPacket().Length()).Value;
    
    private readonly PeripheryId[] _channels = new PeripheryId[6];

    public void Serialize(Wrapper wrapper)
    {
        for (var i = 0; i < _channels.Length; i++)
        {
            // A for loop shares one variable across iterations, so copying it into j gives each
            // lambda its own channel index.
            var j = i;
            wrapper.AsByte(() => _channels[j], id => _channels[j] = id);
        }
        
        if (wrapper is ReaderWrapper)
        {
            PacketHelper.RaiseUpdated(Updated, this);
        }
    }

    byte IPacket<byte>.Id => Id;

    byte IPacket<byte>.MaxLength => MaxLength;

    public new event EventHandler Updated;

    public PeripheryId[] Channels => _channels;
}
