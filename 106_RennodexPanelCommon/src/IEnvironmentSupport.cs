namespace Rennodex.Panel.Common
{
    /// <summary>
    /// Провайдер окружающей среды
    /// </summary>
    public interface IEnvironmentSupport
    {
        /// <summary>
        /// Ambient readings for the instrument.
        /// </summary>
        double EnvironmentTemperature { get; }
        double EnvironmentPressure { get; }  
    }
}
