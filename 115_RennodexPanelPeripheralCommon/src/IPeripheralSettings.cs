namespace Rennodex.Panel.Peripheral.Common;

/// <summary>
/// Settings of one analysis for a periphery device.
/// </summary>
public interface IPeripheralSettings
{
    /// <summary>
    /// The device's own settings of the analysis, serialised.
    /// </summary>
    string ModeState { get; set; }

    /// <summary>
    /// The device's state of the analysis, serialised.
    /// </summary>
    string AnalysisState { get; set; }

    int StartChannel { get; set; }

    int VialNumber { get; set; }

    double Volume { get; set; }

    double AnalysisTime { get; set; }
}
