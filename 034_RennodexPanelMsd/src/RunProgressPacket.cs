using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.Periphery.Common.Helpers;
using System;

namespace Rennodex.Panel.MSD
{
  public class RunProgressPacket : NotifyPropertyChanged, IPacket<uint>, IBinarySerializable
  {
    private const int Id = 256;
    private const int UiId = 9;
    private Str _name = new Str();
    private int _index;
    private sbyte _phase;
    private Str _result = new Str();
    uint IPacket<uint>.Id => UiId;

    public byte MaxLength => (this as IBinarySerializable).Length();

    public Str Name
    {
      get => _name;
      set => SetProperty(ref _name, value);
    }

    public int Index
    {
      get => _index;
      set => SetProperty(ref _index, value);
    }

    public sbyte Phase
    {
      get => _phase;
      set => SetProperty(ref _phase, value);
    }

    public Str Result
    {
      get => _result;
      set => SetProperty(ref _result, value);
    }

    public void Serialize(Wrapper wrapper)
    {
      // A null Str is replaced with a default one so its Serialize call can run; Result gets the
      // same guard below.
      if (Name == null)
        Name = new Str();
      Name.Serialize(wrapper);
      // Index sits between the two strings, so moving this call or the Phase call shifts every
      // later field.
      wrapper.AsInt32<int>(() => Index, d => Index = d);
      // Phase is signed, so values from -128 to 127 round-trip.
      wrapper.AsSByte<sbyte>(() => Phase, d => Phase = d);
      if (Result == null)
        Result = new Str();
      Result.Serialize(wrapper);
      if (!(wrapper is ReaderWrapper))
        return;
      this.Updated?.Invoke(this, EventArgs.Empty);
    }

    public bool IsEqualsWith(IPacket<uint> packet) => packet is RunProgressPacket progressPacket && packet.Id == ((IPacket<uint>) this).Id && progressPacket.UIId == UIId;

    public event EventHandler Updated;

    public int UIId { get; set; } = UiId;
  }
}
