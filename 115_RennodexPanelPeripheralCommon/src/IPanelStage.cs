namespace Rennodex.Panel.Peripheral.Common;

/// <summary>
/// One stage of a device's work for an analysis.
/// </summary>
public interface IPanelStage
{
    string Name { get; }

    /// <summary>
    /// Same for the same stage of every analysis, so stages of parallel analyses can be matched.
    /// </summary>
    string StageId { get; }

    /// <summary>
    /// Text of the stage's progress.
    /// </summary>
    string Status { get; }
}
