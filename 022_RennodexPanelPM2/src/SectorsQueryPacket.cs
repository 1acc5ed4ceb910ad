/*
 * Variable-length list of 16-bit sector numbers with id 62. The frame length is set through Length
 * before serializing. The body holds Length minus one bytes, handled as consecutive UInt16 values,
 * and reading rebuilds Sectors.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using System;

namespace Rennodex.Panel.PM2;

internal class SectorsQueryPacket : NotifyPropertyChanged, IPacket<byte>, IVariableLengthPacket
{
    private const byte Id = 62;
    private int _length;

    public void Serialize(Wrapper wrapper)
    {
        // Rebuilt only when reading, so values assigned to Sectors before a write are kept; an
        // odd body length drops the last byte.
        if (wrapper is ReaderWrapper)
        {
            Sectors = new ushort[_length / 2];
        }

        // On write, Sectors must hold at least _length / 2 entries, otherwise indexing throws.
        for (var i = 0; i < _length / 2; i++)
        {
            // Each lambda captures its own copy of the loop position rather than the shared loop
            // variable.
            var i1 = i;

            wrapper.AsUInt16(() => Sectors[i1], obj => Sectors[i1] = obj);
        }

        if (wrapper is ReaderWrapper)
        {
            Updated?.RaiseUpdated(this);
        }
    }

    byte IPacket<byte>.Id => Id;

    byte IPacket<byte>.MaxLength => MaxLength;

    private static readonly byte MaxLength =
        new Lazy<byte>(() => new SectorsQueryPacket().Length()).Value;
    public event EventHandler? Updated;
    public int Length
    {
        // Stored one lower than the frame length: setting Length to 9 keeps 8 body bytes, which is
        // four sectors.
        get => _length + 1;
        set => _length = value - 1;
    }

    public ushort[] Sectors { get => _sectors; set => SetProperty(ref _sectors, value); }
    private ushort[] _sectors = new ushort[0x64];
}
