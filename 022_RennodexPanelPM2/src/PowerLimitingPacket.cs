 /*
  * Carries eight power entries for packet 0x5D, each a nominal power byte followed by a limiting
  * byte, sixteen bytes in entry order. Powers exposes the same array that Serialize fills, and
  * Updated is raised after a read.
  */
 using System;
using System.Runtime.CompilerServices;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.Plugin.Common;

namespace Rennodex.Panel.PM2;

public class PowerLimitingPacket: NotifyPropertyChanged, IPacket<byte>, IBinarySerializable
{
    private const byte Id = 0x5D;
    
    private static readonly byte MaxLength = new Lazy<byte>(() => new PowerLimitingPacket().Length()).Value;
    
    private readonly Power[] _powers = { new Power(), new Power(), new Power(), new Power(), new Power(), new Power(), new Power(), new Power() };

    public void Serialize(Wrapper wrapper)
    {
        for (var i = 0; i < _powers.Length; i++)
        {
            // j is copied because the for-loop variable is shared by all iterations, and each
            // lambda needs the index of its own entry.
            var j = i;
            wrapper.AsByte(() => _powers[j].NominalPower, b => _powers[j].NominalPower = b);
            wrapper.AsByte(() => _powers[j].Limiting, b => _powers[j].Limiting = b);
        }

        if (wrapper is ReaderWrapper)
        {
            PacketHelper.RaiseUpdated(Updated, this);
        }
    }

    public Power[] Powers => _powers;
    
    public new event EventHandler Updated;

    byte IPacket<byte>.Id => Id;

    byte IPacket<byte>.MaxLength => MaxLength;

    /// <summary>
    /// Power has no change notification, so editing its values raises no PropertyChanged.
    /// </summary>
    public class Power
    {
        public int NominalPower { get; set; }
        public int Limiting { get; set; }
    }
}
