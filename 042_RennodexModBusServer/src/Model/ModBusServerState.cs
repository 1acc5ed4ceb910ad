namespace Rennodex.ModBusServer.Model
{
    /// <summary>
    /// Состояние ModBusServer
    /// </summary>
    public class ModBusServerState
    {
        /// <summary>
        /// Server в рабочем положении
        /// </summary>
        public bool IsWorking { get; set; }
        /// <summary>
        /// Порт, на котором сервер запущен
        /// </summary>
        public int Port { get; set; }
        /// <summary>
        /// Ошибка в работе
        /// </summary>
        public string Error { get; set; }
        /// <summary>
        /// Сообщение к ошибке в работе
        /// </summary>
        public string Message { get; set; }
    }
}
