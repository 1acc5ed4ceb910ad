/*
 * Bindable sample of one signal: its id plus parallel Y and X arrays, each setter raising a change
 * notification through SetProperty.
 */
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.Instrument.Aggregator.SpaceCcds.Model
{
  public class MonitorSignalData : NotifyPropertyChanged
  {
    private string _signalId;
    public const string SignalIDPropertyName = "SignalID";

    public string SignalID
    {
      get => _signalId;
      set => SetProperty(ref _signalId, value, "SignalID");
    }

    private double[] _yData;
    public const string YDataPropertyName = "YData";

    public double[] YData
    {
      get => _yData;
      // Only assigning a new array goes through the setter; changing elements in place raises no
      // notification.
      set => SetProperty(ref _yData, value, "YData");
    }

    private double[] _xData;
    public const string XDataPropertyName = "XData";

    public double[] XData
    {
      get => _xData;
      set => SetProperty(ref _xData, value, "XData");
    }
  }
}
