using System;
using System.IO;

namespace Rennodex.Msd.Communication
{
    /// <summary>
    /// A fixed-size record kept in the detector's flash (tunes, counters).
    /// </summary>
    public interface IFlashSerializable
    {
        void Read(BinaryReader reader);
        void Write(BinaryWriter writer);
    }

    /// <summary>
    /// Ion source fitted, one byte of the counters record.
    /// </summary>
    public enum FlashIonSource : byte
    {
        Usual,
        CI,
        Helium,

        EI = Usual,
    }

    /// <summary>
    /// Option flags, one byte of the counters record.
    /// </summary>
    [Flags]
    public enum FlashFlags : byte
    {
        None = 0,
        Multiplier3000V = 1,
    }
}
