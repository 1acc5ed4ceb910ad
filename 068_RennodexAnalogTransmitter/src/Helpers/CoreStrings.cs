namespace Rennodex.AnalogTransmitter.Helpers;

/// <summary>
/// Log texts of the module search.
/// </summary>
internal static class CoreStrings
{
    public const string ErrorFindingDevices = "Error finding devices";
}
