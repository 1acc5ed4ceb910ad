/*
 * Carries a chromatograph command parameter's session id and command alongside the common ModBus
 * parameter proxy fields.
 */
using Rennodex.ModBusServer.Model.Panel;

namespace Rennodex.ModBusServer.Model.Proxy
{
    /// <summary>
    /// Proxy-параметр команд подключения/отключения прибора
    /// </summary>
    public class ChromatographCommandParamProxy : ModBusParamProxy
    {
        public string SessionId { get; set; }
        public ChromatographCommand Command { get; set; }
    }
}
