using System;

namespace Rennodex.Panel.Instrument.Aggregator.Nc.Helpers;

/// <summary>
/// Metadata is 0, so it is always loaded and cannot be tested with HasFlag.
/// </summary>
[Flags]
public enum ChromatogramLoadLevels
{
    /// <summary>
    /// load only metadata
    /// </summary>
    Metadata = 0,

    /// <summary>
    /// load and access overall chromatogram
    /// </summary>
    Chromatogram = 1,

    /// <summary>
    /// load and access chromatogram channels data
    /// </summary>
    Channels = 2,

    /// <summary>
    /// Loads both the overall chromatogram and its channel data together with the metadata.
    /// </summary>
    All = Chromatogram | Channels
}
