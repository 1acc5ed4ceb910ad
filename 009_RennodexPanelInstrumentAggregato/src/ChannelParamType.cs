namespace Rennodex.Panel.Instrument.Aggregator;

/// <summary>
/// Names of the parameters in a channel description.
/// </summary>
public enum ChannelParamType
{
    /// <summary>
    /// Frequency
    /// </summary>
    Frequency,
    /// <summary>
    /// Frequency tag
    /// </summary>
    Freq,
    /// <summary>
    /// Frequency tag
    /// </summary>
    SamplingFrequency,
    /// <summary>
    /// Signal start time
    /// </summary>
    StartTime,
    /// <summary>
    /// Start point
    /// </summary>
    StartScan,
    /// <summary>
    /// End scan number
    /// </summary>
    EndScan,
    /// <summary>
    /// Count per scan
    /// </summary>
    CountPerScan,
    /// <summary>
    /// Mass
    /// </summary>
    M,
    /// <summary>
    /// Unknown tag
    /// </summary>
    Unknown,
    /// <summary>
    /// Channel type
    /// </summary>
    Type,
    /// <summary>
    /// Channel number
    /// </summary>
    Channel,
    /// <summary>
    /// Fixed channels
    /// </summary>
    FixChannels
}
