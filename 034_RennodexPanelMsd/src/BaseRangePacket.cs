using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.Periphery.Common.Helpers;
using System;

namespace Rennodex.Panel.MSD
{
  public class BaseRangePacket : NotifyPropertyChanged, IPacket<uint>, IBinarySerializable
  {
    private const int Id = 256;
    private const int UiId = 12;
    private Range _range = new Range();
    private ushort _code;
    uint IPacket<uint>.Id => UiId;

    public byte MaxLength => (this as IBinarySerializable).Length();

    public Range Range
    {
      get => _range;
      set => SetProperty(ref _range, value);
    }

    public ushort Code
    {
      get => _code;
      set => SetProperty(ref _code, value);
    }

    public void Serialize(Wrapper wrapper)
    {
      // A null Range is replaced through the Range setter with a default one before use, so
      // writing after Range was set to null emits a default range rather than failing.
      if (this.Range == null)
        this.Range = new Range();
      this.Range.Serialize(wrapper);
      wrapper.AsUInt16<ushort>(() => Code, d => Code = d);
      if (!(wrapper is ReaderWrapper))
        return;
      this.Updated?.Invoke(this, EventArgs.Empty);
    }

    public bool IsEqualsWith(IPacket<uint> packet) => packet is BaseRangePacket baseRangePacket && packet.Id == ((IPacket<uint>) this).Id && baseRangePacket.UIId == UIId;

    public event EventHandler Updated;

    public int UIId { get; set; } = UiId;
  }
}
