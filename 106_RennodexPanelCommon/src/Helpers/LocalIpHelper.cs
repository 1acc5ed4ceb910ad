using System.Net;
using System.Net.Sockets;

using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.Panel.Common.Helpers;

public static class LocalIpHelper
{
    public static string GetLocalIpFor(string destinationHost)
    {
        // In standalone modes the loopback address is returned without any route lookup.
        if (CommandLine.StandAlone || CommandLine.StandAloneChild)
        {
            return IPAddress.Loopback.ToString();
        }

        try
        {
            EventsLogger.Debug("GetLocalIpFor " + destinationHost, "+");

            // The socket is IPv4-only, so a destination reachable only over IPv6 fails in Connect
            // and yields null.
            var (host, port) = ParseHostAndPort(destinationHost);

            using Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // Connecting a UDP socket sends no packet. The OS only picks the outgoing route, whose
            // local address becomes LocalEndPoint.
            socket.Connect(host, port); // запрос маршрута
            if (socket.LocalEndPoint is IPEndPoint localEp)
            {
                EventsLogger.Debug(nameof(LocalIpHelper), $"{localEp.Address}");
                return localEp.Address.ToString();
            }
            // Callers must handle null: it is returned instead of throwing whenever no address is
            // found.
            return null;
        }
        catch (Exception ex)
        {
            EventsLogger.Error(nameof(LocalIpHelper), ex, "Ошибка определения локального IP для " + destinationHost);
            return null;
        }
        finally
        {
            EventsLogger.Debug("GetLocalIpFor " + destinationHost, "-");
        }
    }

    private static (string host, int port) ParseHostAndPort(string destination)
    {
        if (string.IsNullOrWhiteSpace(destination))
            return ("localhost", 80);

        // если схема есть — пытаемся стандартно (абсолютный URI)
        if (destination.Contains("://") && Uri.TryCreate(destination, UriKind.Absolute, out var absUri))
        {
            return (absUri.Host, absUri.Port);
        }

        // общий случай: пробуем сгенерировать абсолютный URI с http://
        if (Uri.TryCreate("http://" + destination, UriKind.Absolute, out var uri3))
        {
            // Если входная строка содержала двоеточие порта — uri3.Port вернет его;
            // если нет — порт будет по умолчанию для http (80).
            int port = (destination.Contains(':') && !destination.EndsWith(":")) ? uri3.Port : 80;
            return (uri3.Host, port);
        }

        // fallback: если ничего не свершилось — возвращаем destination как host и дефолтный порт 80
        return (destination, 80);
    }

}
