/*
 * Carries one BaseCommand_Code, written or read through a Wrapper as a 16-bit value; Updated fires
 * only on the ReaderWrapper path, after the code is set.
 */
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.Periphery.Common.Helpers;
using System;

namespace Rennodex.Panel.MSD
{
  public class BaseCommandPacket : NotifyPropertyChanged, IPacket<uint>, IBinarySerializable
  {
    private const int Id = 256;
    private const int UiId = 10;
    private BaseCommand_Code _code;
    uint IPacket<uint>.Id => UiId;

    public byte MaxLength => (this as IBinarySerializable).Length();

    public BaseCommand_Code Code
    {
      get => _code;
      set => SetProperty(ref _code, value);
    }

    public void Serialize(Wrapper wrapper)
    {
      wrapper.AsUInt16<BaseCommand_Code>(() => Code, d => Code = d);
      if (!(wrapper is ReaderWrapper))
        return;
      this.Updated?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// The interface Id is the UiId constant, so same-type packets always agree on it and a match
    /// rests on the type plus the settable UIId.
    /// </summary>
    public bool IsEqualsWith(IPacket<uint> packet) => packet is BaseCommandPacket baseCommandPacket && packet.Id == ((IPacket<uint>) this).Id && baseCommandPacket.UIId == UIId;

    public event EventHandler Updated;

    public int UIId { get; set; } = UiId;
  }
}
