namespace Rennodex.Panel.Peripheral.Common.Exceptions;

/// <summary>
/// Error of a periphery device; Message is a resource text, Parameters fill its placeholders.
/// </summary>
public class PeripheryException : Exception
{
    public PeripheryException(string message) : base(message)
    {
    }

    public object[] Parameters { get; set; }
}
