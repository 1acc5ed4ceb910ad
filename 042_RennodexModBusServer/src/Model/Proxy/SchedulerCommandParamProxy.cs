using Rennodex.ModBusServer.Model.Panel;

namespace Rennodex.ModBusServer.Model.Proxy
{
    /// <summary>
    /// Proxy-параметр команд запуска выполнения программ анализа по расписанию
    /// </summary>
    public class SchedulerCommandParamProxy : ModBusParamProxy
    {
        /// <summary>
        /// Scheduler command for a start channel.
        /// </summary>
        public SchedulerCommand Command { get; set; }
        public int StartChannel { get; set; }

    }
}
