/*
 * Holds one analysis's settings for a periphery device. Start channel, vial number, volume and
 * analysis time live in fields here. The two state strings are not stored at all: they are routed
 * to four abstract methods that a subclass implements over its own model. Changes are reported
 * through the NotifyPropertyChanged base.
 */
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.Peripheral.Common;

/// <summary>
/// Stage settings of a periphery device; the device-specific part is kept in the mode and
/// analysis state strings, which the subclass reads and writes.
/// </summary>
public abstract class PeripherySettingsBase : NotifyPropertyChanged, IPeripheralSettings
{
    private int _startChannel;
    private int _vialNumber;
    private double _volume;
    private double _analysisTime;

    public IPeripheralDevice Device { get; protected set; }

    /// <summary>
    /// Each read builds the string anew from the subclass. The change notice is raised after
    /// SetModeState, so a handler that reads ModeState again goes through GetModeState.
    /// </summary>
    public string ModeState
    {
        get { return GetModeState(); }
        set
        {
            SetModeState(value);
            RaisePropertyChanged(nameof(ModeState));
        }
    }

    public string AnalysisState
    {
        get { return GetAnalysisState(); }
        set
        {
            SetAnalysisState(value);
            RaisePropertyChanged(nameof(AnalysisState));
        }
    }

    public int StartChannel
    {
        get { return _startChannel; }
        set { SetProperty(ref _startChannel, value); }
    }

    public int VialNumber
    {
        get { return _vialNumber; }
        set { SetProperty(ref _vialNumber, value); }
    }

    public double Volume
    {
        get { return _volume; }
        set { SetProperty(ref _volume, value); }
    }

    public double AnalysisTime
    {
        get { return _analysisTime; }
        set { SetProperty(ref _analysisTime, value); }
    }

    /// <summary>
    /// Each Get/Set pair works over one serialised string, because IPeripheralSettings exposes only
    /// that string to the scheduler.
    /// </summary>
    protected abstract string GetModeState();

    protected abstract void SetModeState(string value);

    protected abstract string GetAnalysisState();

    protected abstract void SetAnalysisState(string value);
}
