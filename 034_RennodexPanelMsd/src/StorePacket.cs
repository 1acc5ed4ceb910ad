using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.Periphery.Common.Helpers;
using System;

namespace Rennodex.Panel.MSD
{
  public class StorePacket : NotifyPropertyChanged, IPacket<uint>, IBinarySerializable
  {
    private const int Id = 256;
    private const int UiId = 7;
    private byte _type;
    private byte _command;
    private Str[] _args = new Str[0];
    uint IPacket<uint>.Id => UiId;

    public byte MaxLength => (this as IBinarySerializable).Length();

    public byte Type
    {
      get => _type;
      set => SetProperty(ref _type, value);
    }

    public byte Command
    {
      get => _command;
      set => SetProperty(ref _command, value);
    }

    public Str[] Args
    {
      get => _args;
      set => SetProperty(ref _args, value);
    }

    public void Serialize(Wrapper wrapper)
    {
      wrapper.AsByte<byte>(() => Type, d => Type = d);
      wrapper.AsByte<byte>(() => Command, d => Command = d);
      // The count is taken from Args when writing; when reading it starts at 0 and the setter
      // supplies the incoming value, so 2 makes a new two-slot Args array.
      int countArgs = wrapper is ReaderWrapper ? 0 : Args.Length;
      wrapper.AsUInt32<int>(() => countArgs, c => countArgs = c);
      if (wrapper is ReaderWrapper)
        Args = new Str[countArgs];
      for (int index = 0; index < countArgs; ++index)
      {
        // Read-side slots start null and each gets a fresh Str; a null slot on write is likewise
        // replaced and sent as a default Str.
        if (Args[index] == null)
          Args[index] = new Str();
        Args[index].Serialize(wrapper);
      }
      if (!(wrapper is ReaderWrapper))
        return;
      this.Updated?.Invoke(this, EventArgs.Empty);
    }

    public bool IsEqualsWith(IPacket<uint> packet) => packet is StorePacket storePacket && packet.Id == ((IPacket<uint>) this).Id && storePacket.UIId == UIId;

    public event EventHandler Updated;

    public int UIId { get; set; } = UiId;
  }
}
