using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.Periphery.Common.Helpers;
using System;

namespace Rennodex.Panel.MSD
{
  public class MethodCi : NotifyPropertyChanged
  {
    private byte _gas;
    private byte _inlet;
    private double _flow;

    public byte Gas
    {
      get => _gas;
      set => SetProperty(ref _gas, value);
    }

    public byte Inlet
    {
      get => _inlet;
      set => SetProperty(ref _inlet, value);
    }

    public double Flow
    {
      get => _flow;
      set => SetProperty(ref _flow, value);
    }

    public void Serialize(Wrapper wrapper)
    {
      wrapper.AsByte<byte>(() => Gas, d => Gas = d);
      wrapper.AsByte<byte>(() => Inlet, d => Inlet = d);
      wrapper.AsDouble<double>(() => Flow, d => Flow = d);
      // Updated fires only on the ReaderWrapper path, once all three fields have been assigned.
      if (!(wrapper is ReaderWrapper))
        return;
      this.Updated?.Invoke(this, EventArgs.Empty);
    }

    public event EventHandler Updated;
  }
}
