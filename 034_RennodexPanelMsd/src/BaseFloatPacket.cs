using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.Periphery.Common.Helpers;
using System;

namespace Rennodex.Panel.MSD
{
  public class BaseFloatPacket : NotifyPropertyChanged, IPacket<uint>, IBinarySerializable
  {
    private const int Id = 256;
    private const int UiId = 11;
    private double _value;
    private ushort _code;
    uint IPacket<uint>.Id => UiId;

    public byte MaxLength => (this as IBinarySerializable).Length();

    public double Value
    {
      get => _value;
      set => SetProperty(ref _value, value);
    }

    public ushort Code
    {
      get => _code;
      set => SetProperty(ref _code, value);
    }

    public void Serialize(Wrapper wrapper)
    {
      // The double goes first and the 16-bit code second; swapping these two calls changes the
      // byte layout.
      wrapper.AsDouble<double>(() => Value, d => Value = d);
      wrapper.AsUInt16<ushort>(() => Code, d => Code = d);
      if (!(wrapper is ReaderWrapper))
        return;
      this.Updated?.Invoke(this, EventArgs.Empty);
    }

    public bool IsEqualsWith(IPacket<uint> packet) => packet is BaseFloatPacket baseFloatPacket && packet.Id == ((IPacket<uint>) this).Id && baseFloatPacket.UIId == UIId;

    public event EventHandler Updated;

    /// <summary>
    /// Starts at 11, the same value the interface Id reports, and IsEqualsWith compares it
    /// directly.
    /// </summary>
    public int UIId { get; set; } = UiId;
  }
}
