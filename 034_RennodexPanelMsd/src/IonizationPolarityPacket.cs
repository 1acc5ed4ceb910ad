using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.Periphery.Common.Helpers;
using System;

namespace Rennodex.Panel.MSD
{
  public class IonizationPolarityPacket : NotifyPropertyChanged, IPacket<uint>, IBinarySerializable
  {
    private const int Id = 256;
    private const int UiId = 14;
    private byte _code;
    uint IPacket<uint>.Id => UiId;

    public byte MaxLength => (this as IBinarySerializable).Length();

    public byte Code
    {
      get => _code;
      set => SetProperty(ref _code, value);
    }

    public void Serialize(Wrapper wrapper)
    {
      wrapper.AsByte<byte>(() => Code, d => Code = d);
      if (!(wrapper is ReaderWrapper))
        return;
      this.Updated?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Unlike the sibling packets, this compares the other packet's UIId with the constant 14
    /// rather than with this instance's UIId, so changing UIId here has no effect on matching.
    /// </summary>
    public bool IsEqualsWith(IPacket<uint> packet) => packet is IonizationPolarityPacket ionizationPolarityPacket && packet.Id == ((IPacket<uint>) this).Id && ionizationPolarityPacket.UIId == UiId;

    public event EventHandler Updated;

    public int UIId { get; set; } = UiId;
  }
}
