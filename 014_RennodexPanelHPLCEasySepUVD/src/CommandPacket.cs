/*
 * Base for commands whose body is only raw bytes: each subclass supplies an identifier, and
 * Serialize writes PayLoad as is.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.HPLC.EasySep.UVD;

internal abstract class CommandPacket : NotifyPropertyChanged, IPacket<byte>
{
    public static string PayLoadPropertyName = "PayLoad";

    private byte[]? _payLoad = default;

    public abstract byte Id { get; }

    public void Serialize(Wrapper wrapper)
    {
        // A null or empty payload leaves the body empty, so such a command is header only.
        if ((PayLoad?.Length ?? 0) == 0)
            return;

        wrapper.AsBytes(PayLoad!.Length, () => PayLoad!, bytes => { });
    }

    /// <summary>
    /// Payload length plus 4: an empty payload gives 4, a four-byte payload gives 8.
    /// </summary>
    public byte MaxLength => (byte)((PayLoad?.Length ?? 0) + 4);

    public event EventHandler? Updated;

    public byte[]? PayLoad
    {
        get => _payLoad;
        set => SetProperty(ref _payLoad, value, PayLoadPropertyName);
    }
}
