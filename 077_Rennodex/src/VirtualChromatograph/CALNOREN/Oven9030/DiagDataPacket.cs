/*
 * Models a diagnostic packet with code 590598. One Serialize method binds its fields to a binary
 * Wrapper, with getter/setter pairs covering both directions. Fields go in a fixed order: a 32-bit
 * Diagnosis, a single-precision Value and a Pass flag stored as one byte. Setters use SetProperty
 * for change notification, and a read also raises Updated for the whole packet.
 */
using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.HPLC.Calnoren.Common;
using Rennodex.Panel.HPLC.Calnoren.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.VirtualChromatograph.CALNOREN.Oven9030
{

  public class DiagDataPacket : NotifyPropertyChanged, IPacket
  {
    private readonly string _id;

    uint IPacket.Code => 590598;
    long IPacket.MaxLength => MaxLength.Value;

    string IComposite.Id => _id;

    void IBinarySerializable.Serialize(Wrapper wrapper)
    {
      wrapper.AsUInt32(() => Diagnosis, v => Diagnosis = v);
      wrapper.AsSingle(() => Value, v => Value = v);
      wrapper.AsByte(() => Pass, v => Pass = v);
      // Raised only on reads, after all three fields are filled, so handlers never see a half-read
      // packet.
      if (wrapper is ReaderWrapper)
        RaiseUpdated();
    }

    public event Action<IPacket> Updated;

    private void RaiseUpdated() => Updated?.Invoke(this);

    [MeasuredParameter] public uint Diagnosis { get => _diagnosis; set => SetProperty(ref _diagnosis, value); }
    [MeasuredParameter] public float Value { get => _value; set => SetProperty(ref _value, value); }
    [MeasuredParameter] public bool Pass { get => _pass; set => SetProperty(ref _pass, value); }

    private uint _diagnosis;
    private float _value;
    private bool _pass;

    public DiagDataPacket(string id = "DiagDataPacket")
    {
      _id = id;
    }

    /// <summary>
    /// Lazy, so the length is computed once, from a fresh default instance, on first access.
    /// </summary>
    private static readonly Lazy<long> MaxLength = new (() => new DiagDataPacket("DiagDataPacket").Length());
  }
}
