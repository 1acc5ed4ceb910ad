using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.Periphery.Common.Helpers;
using System;

namespace Rennodex.Panel.MSD
{
  public class SimpleMethodPacket : NotifyPropertyChanged, IPacket<uint>, IBinarySerializable
  {
    private const int Id = 256;
    private const int UiId = 15;
    private Range[] _masses = new Range[0];
    private bool _pairMasses;
    private bool _ionGuideQ1;
    private bool _ionGuideQ2;
    private byte _scanQ;
    private double _scanRate;
    private bool _raw;
    private bool _centroids;
    private bool _labels;
    uint IPacket<uint>.Id => UiId;

    public byte MaxLength => (this as IBinarySerializable).Length();

    public Range[] Masses
    {
      get => _masses;
      set => SetProperty(ref _masses, value);
    }

    public bool PairMasses
    {
      get => _pairMasses;
      set => SetProperty(ref _pairMasses, value);
    }

    public bool IonGuideQ1
    {
      get => _ionGuideQ1;
      set => SetProperty(ref _ionGuideQ1, value);
    }

    public bool IonGuideQ2
    {
      get => _ionGuideQ2;
      set => SetProperty(ref _ionGuideQ2, value);
    }

    public byte ScanQ
    {
      get => _scanQ;
      set => SetProperty(ref _scanQ, value);
    }

    public double ScanRate
    {
      get => _scanRate;
      set => SetProperty(ref _scanRate, value);
    }

    public bool Raw
    {
      get => _raw;
      set => SetProperty(ref _raw, value);
    }

    public bool Centroids
    {
      get => _centroids;
      set => SetProperty(ref _centroids, value);
    }

    public bool Labels
    {
      get => _labels;
      set => SetProperty(ref _labels, value);
    }

    public void Serialize(Wrapper wrapper)
    {
      // On write the count is Masses.Length; on read it starts at 0 and the setter replaces it,
      // after which Masses becomes a new array of that size. The count travels as 16 bits, so it
      // ranges from 0 to 65535.
      int countMasses = wrapper is ReaderWrapper ? 0 : Masses.Length;
      wrapper.AsUInt16<int>(() => countMasses, c => countMasses = c);
      if (wrapper is ReaderWrapper)
        Masses = new Range[countMasses];
      for (int index = 0; index < countMasses; ++index)
      {
        // After a read every slot is null, so each gets a fresh Range to fill; on write a null
        // slot is also replaced, leaving a default Range stored in Masses.
        if (Masses[index] == null)
          Masses[index] = new Range();
        Masses[index].Serialize(wrapper);
      }
      // Booleans go out as 1 or 0 bytes; on read any nonzero byte sets the flag.
      wrapper.AsByte<int>(() => PairMasses ? 1 : 0, d => PairMasses = d > 0);
      wrapper.AsByte<int>(() => IonGuideQ1 ? 1 : 0, d => IonGuideQ1 = d > 0);
      wrapper.AsByte<int>(() => IonGuideQ2 ? 1 : 0, d => IonGuideQ2 = d > 0);
      wrapper.AsByte<byte>(() => ScanQ, d => ScanQ = d);
      wrapper.AsDouble<double>(() => ScanRate, d => ScanRate = d);
      wrapper.AsByte<int>(() => Raw ? 1 : 0, d => Raw = d > 0);
      wrapper.AsByte<int>(() => Centroids ? 1 : 0, d => Centroids = d > 0);
      wrapper.AsByte<int>(() => Labels ? 1 : 0, d => Labels = d > 0);
      if (!(wrapper is ReaderWrapper))
        return;
      this.Updated?.Invoke(this, EventArgs.Empty);
    }

    public bool IsEqualsWith(IPacket<uint> packet) => packet is SimpleMethodPacket simpleMethodPacket && packet.Id == ((IPacket<uint>) this).Id && simpleMethodPacket.UIId == UIId;

    public event EventHandler Updated;

    public int UIId { get; set; } = UiId;
  }
}
