namespace Rennodex.Panel.Peripheral.Common;

/// <summary>
/// Result of IPeripheralDevice.Execute: the outcome and a message with its parameters.
/// </summary>
public class PeripheralStageExecutionResult
{
    public PeripheralExecutionResult Result { get; set; }

    public string Message { get; set; }

    public object[] MessageParams { get; set; }
}
