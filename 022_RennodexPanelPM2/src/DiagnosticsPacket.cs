/*
 * Maps packet 73 to a single DiagnosticsCode byte and raises Updated after a read.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2;

public class DiagnosticsPacket : NotifyPropertyChanged, IPacket<byte>
{
    private const int Id = 73;
    private static readonly byte MaxLength = new Lazy<byte>(() => new DiagnosticsPacket().Length()).Value;
    
    private DiagnosticsCode _code;

    /// <inheritdoc />
    void IBinarySerializable.Serialize(Wrapper wrapper)
    {
        // Serialize is implemented explicitly, so only callers holding an IBinarySerializable can
        // reach it. The code byte is the whole payload.
        wrapper.AsByte(() => Code, code => Code = code);
        
        if (wrapper is ReaderWrapper)
            PacketHelper.RaiseUpdated(Updated, this);
    }
    
    /// <inheritdoc />
    public event EventHandler? Updated;

    public DiagnosticsCode Code
    {
        get => _code;
        set => SetProperty(ref _code, value);
    }
    
    /// <inheritdoc />
    byte IPacket<byte>.Id => Id;

    /// <inheritdoc />
    byte IPacket<byte>.MaxLength => MaxLength;
}
