/*
 * Bindable description of one signal: its id, name and owning device, plus title and scale factor
 * for each axis. Every setter goes through SetProperty with a name equal to the matching public
 * constant, so listeners can compare against those constants.
 */
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.Instrument.Aggregator.SpaceCcds.Model
{
  public class SignalInfo : NotifyPropertyChanged
  {
    private string _signalId;
    public const string SignalIDPropertyName = "SignalID";

    public string SignalID
    {
      get => _signalId;
      set => SetProperty(ref _signalId, value, "SignalID");
    }

    private string _signalName;
    public const string SignalNamePropertyName = "SignalName";

    public string SignalName
    {
      get => _signalName;
      set => SetProperty(ref _signalName, value, "SignalName");
    }

    private string _deviceId;
    public const string DeviceIDPropertyName = "DeviceID";

    public string DeviceID
    {
      get => _deviceId;
      set => SetProperty(ref _deviceId, value, "DeviceID");
    }

    private string _yAxisTitle;
    public const string YAxisTitlePropertyName = "YAxisTitle";

    public string YAxisTitle
    {
      get => _yAxisTitle;
      set => SetProperty(ref _yAxisTitle, value, "YAxisTitle");
    }

    /// <summary>
    /// Scale factors start at 1.0 rather than the double default of 0, so a description that never
    /// sets them still has a neutral factor.
    /// </summary>
    private double _yAxisScaleFactor = 1.0;
    public const string YAxisScaleFactorPropertyName = "YAxisScaleFactor";

    public double YAxisScaleFactor
    {
      get => _yAxisScaleFactor;
      set => SetProperty(ref _yAxisScaleFactor, value, "YAxisScaleFactor");
    }

    private string _xAxisTitle;
    public const string XAxisTitlePropertyName = "XAxisTitle";

    public string XAxisTitle
    {
      get => _xAxisTitle;
      set => SetProperty(ref _xAxisTitle, value, "XAxisTitle");
    }

    /// <summary>
    /// Same 1.0 starting value as the Y factor.
    /// </summary>
    private double _xAxisScaleFactor = 1.0;
    public const string XAxisScaleFactorPropertyName = "XAxisScaleFactor";

    public double XAxisScaleFactor
    {
      get => _xAxisScaleFactor;
      set => SetProperty(ref _xAxisScaleFactor, value, "XAxisScaleFactor");
    }
  }
}
