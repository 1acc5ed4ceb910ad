using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.Periphery.Common.Helpers;
using System;

namespace Rennodex.Panel.MSD
{
  public class RunPacket : NotifyPropertyChanged, IPacket<uint>, IBinarySerializable
  {
    private const int Id = 256;
    private const int UiId = 8;
    private Str _name = new Str();
    private bool _ignoreErrors;
    private bool _runInfinite;
    private uint[] _skips = new uint[0];
    uint IPacket<uint>.Id => UiId;

    public byte MaxLength => (this as IBinarySerializable).Length();

    public Str Name
    {
      get => _name;
      set => SetProperty(ref _name, value);
    }

    public bool IgnoreErrors
    {
      get => _ignoreErrors;
      set => SetProperty(ref _ignoreErrors, value);
    }

    public bool RunInfinite
    {
      get => _runInfinite;
      set => SetProperty(ref _runInfinite, value);
    }

    public uint[] Skips
    {
      get => _skips;
      set => SetProperty(ref _skips, value);
    }

    public void Serialize(Wrapper wrapper)
    {
      if (Name == null)
        Name = new Str();
      Name.Serialize(wrapper);
      // Writes 1 or 0; on read any nonzero byte counts as true.
      wrapper.AsByte<int>(() => IgnoreErrors ? 1 : 0, d => IgnoreErrors = d > 0);
      wrapper.AsByte<int>(() => RunInfinite ? 1 : 0, d => RunInfinite = d > 0);
      // On write the count comes from Skips; on read it starts at 0 and is replaced by the setter
      // below, so an incoming 3 yields a new three-element array that the loop then fills.
      int countSkips = wrapper is ReaderWrapper ? 0 : Skips.Length;
      wrapper.AsUInt32<int>(() => countSkips, c => countSkips = c);
      if (wrapper is ReaderWrapper)
        Skips = new uint[countSkips];
      for (int i = 0; i < countSkips; ++i)
      {
        int i1 = i;
        wrapper.AsUInt32<uint>(() => Skips[i1], d => Skips[i1] = d);
      }
      if (!(wrapper is ReaderWrapper))
        return;
      this.Updated?.Invoke(this, EventArgs.Empty);
    }

    public bool IsEqualsWith(IPacket<uint> packet) => packet is RunPacket runPacket && packet.Id == ((IPacket<uint>) this).Id && runPacket.UIId == UIId;

    public event EventHandler Updated;

    public int UIId { get; set; } = UiId;
  }
}
