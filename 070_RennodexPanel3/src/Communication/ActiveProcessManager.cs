using System.Diagnostics;
using Rennodex.Panel.Common;

namespace Rennodex.Panel3.Communication
{
    /// <summary>
    /// Groups a process with its port and the host, profile, user and database connection strings
    /// stored alongside it; no member is validated or given a default.
    /// </summary>
    public class ProcessMetaData
    {
        public Process Process { get; set; }
        public int Port { get; set; }

        /// <summary>
        /// IP-адрес хоста
        /// </summary>
        public string HostIp { get; set; }

        /// <summary>
        /// Идентификатор профиля подключения приборов
        /// </summary>
        public string ProfileId { get; set; }

        /// <summary>
        /// IP-адрес профиля по умолчанию
        /// </summary>
        public string DefaultProfileIp { get; set; }

        /// <summary>
        /// Идентификатор пользователя
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// Подключение к базе
        /// </summary>
        public string AnlUrl { get; set; }
    }

    /// <summary>
    /// Pairs a URL with a ConnectionError value.
    /// </summary>
    public class ConnectionResult
    {
        public string Url { get; set; }
        public ConnectionError Error { get; set; }
    }
}
