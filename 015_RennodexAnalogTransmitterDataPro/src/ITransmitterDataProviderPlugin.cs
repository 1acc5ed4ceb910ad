#region Using Directives

using Rennodex.Panel.Plugin.Common;

#endregion

namespace Rennodex.AnalogTransmitter.DataProvider
{
    /// <summary>
    /// Combines plugin identity and metadata with a factory for the plugin's data provider.
    /// </summary>
    public interface ITransmitterDataProviderPlugin : IPluginInfo, IPluginMetadata
    {
        /// <summary>
        /// Возвращает дата провайдер плагина
        /// </summary>
        /// <returns>Дата провайдер плагина</returns>
        ITransmitterDataProvider GetProvider();
    }
}
