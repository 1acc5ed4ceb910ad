/*
 * Writes the current local time as eight bytes: two fixed leading bytes, then the year offset from
 * 2000, month, day, hour, minute and second. Reading stores nothing.
 */
namespace Rennodex.Panel.HPLC.EasySep.UVD;

using Common.Helpers;
using Common.ParamsModelPresenter;

internal class SystemTimePacket : NotifyPropertyChanged, IPacket<byte>
{
    private const byte ID = 0x04;

    public void Serialize(Wrapper wrapper)
    {
        // The clock is read once, so all six fields come from the same instant.
        var date = DateTime.Now;
        
        wrapper.AsByte(() => 82, i => { });
        wrapper.AsByte(() => 24, i => { });
        wrapper.AsByte(() => date.Year - 2000, i => { });
        wrapper.AsByte(() => date.Month, i => { });
        wrapper.AsByte(() => date.Day, i => { });
        wrapper.AsByte(() => date.Hour, i => { });
        wrapper.AsByte(() => date.Minute, i => { });
        wrapper.AsByte(() => date.Second, i => { });
    }

    public byte Id => ID;
    public byte MaxLength => 12;

    public event EventHandler? Updated;
}
