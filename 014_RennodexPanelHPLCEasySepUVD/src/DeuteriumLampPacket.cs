/*
 * One-byte lamp switch: writes 1 for on and 0 for off, and on reading any nonzero byte counts as
 * on.
 */
namespace Rennodex.Panel.HPLC.EasySep.UVD;

using Common.Helpers;
using Common.ParamsModelPresenter;

internal class DeuteriumLampPacket : NotifyPropertyChanged, IPacket<byte>
{
    public const byte ID = 0x49;
    public static string IsOnPropertyName = "IsOn";
    private bool _isOn = false;

    public void Serialize(Wrapper wrapper)
    {
        wrapper.AsByte(() => IsOn ? 1 : 0, i => IsOn = (i > 0));
    }

    public byte Id => ID;
    /// <summary>
    /// One body byte plus 4.
    /// </summary>
    public byte MaxLength => 5;

    public event EventHandler? Updated;

    public bool IsOn
    {
        get => _isOn;
        set => SetProperty(ref _isOn, value, IsOnPropertyName);
    }
}
