namespace Rennodex.AnalogTransmitter.DataProvider
{
    /// <summary>
    /// A provider whose value is a yes/no state (0 or non-zero) rather than a measured quantity.
    /// </summary>
    public interface IBoolTransmitterDataProvider : ITransmitterDataProvider
    {
    }
}
