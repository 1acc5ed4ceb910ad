#nullable disable
using System.IO;
using System.Net;

namespace Rennodex.GCEmulator.Communication
{
    /// <summary>
    /// Событие с подключением или отключением клиента.
    /// </summary>
    /// <param name="sender">Источник события.</param>
    /// <param name="clientStream">Клиент.</param>
    public delegate void ClientEventHandler(object sender, ClientStream clientStream);

    /// <summary>
    /// Событие получения данных от сервера.
    /// </summary>
    /// <param name="ip">IP сервера отправителя.</param>
    /// <returns>Отправляемые данные</returns>
    public delegate byte[] GetUnswerEventHandler(IPAddress ip);

    /// <summary>
    /// Событие получения потока данных для отправки.
    /// </summary>
    /// <param name="stream">Поток для отправки данных.</param>
    public delegate void ServerDataEventHandler(Stream stream);

    /// <summary>
    /// Событие получения данных от сервера.
    /// </summary>
    /// <param name="stream">Данные</param>
    /// <param name="clientStream">Клиент.</param>    
    public delegate void ServerDataReceivedEventHandler(Stream stream, ClientStream clientStream);
}
