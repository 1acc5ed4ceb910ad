#nullable disable
using System.Net;
using System.Net.Sockets;

namespace Rennodex.GCEmulator.Communication
{
    /// <summary>
    /// Расширенный слушатель.
    /// </summary>
    public class TcpListenerEx : TcpListener
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="localEp">Сетевой адрес.</param>
        public TcpListenerEx(IPEndPoint localEp) : base(localEp)
        {
        }

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="localaddr">Локальный адрес.</param>
        /// <param name="port">Порт.</param>
        public TcpListenerEx(IPAddress localaddr, int port) : base(localaddr, port)
        {
        }

        /// <summary>
        /// Слушает порт.
        /// </summary>
        /// <value>Признак.</value>
        public bool Active
        {
            // TcpListener.Active is protected. This re-exposes it publicly so IsWorking can tell
            // whether the listener has started and has not been stopped.
            get { return base.Active; }
        }
    }
}
