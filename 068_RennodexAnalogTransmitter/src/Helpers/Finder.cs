using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Net.NetworkInformation;
using Rennodex.Converter.Logger;

// ReSharper disable once CheckNamespace
namespace Rennodex.AnalogTransmitter.Helpers
{
    /// <summary>
    /// Представляет класс для поиска устройств в сети.
    /// </summary>
    public class Finder
    {
        /// <summary>
        /// Начинает поиск устройств в сети в течение указанного времени.
        /// </summary>
        /// <param name="timeout">Время ожидания ответа в миллисекундах.</param>
        public void Find(int timeout)
        {
            var ips = NetworkInterface.GetAllNetworkInterfaces().SelectMany(a => a.GetIPProperties().UnicastAddresses)
                .Where(addr => addr.Address.AddressFamily == AddressFamily.InterNetwork).Select(a => a.Address).ToArray();
            var clients = new List<UdpClient>();
            foreach (var ip in ips)
            {
                try
                {
                    // Binding to each interface address makes the broadcast go out on that
                    // interface; port 0 lets the system choose the port.
                    var udpClient = new UdpClient(new IPEndPoint(ip, 0)) { EnableBroadcast = true };
                    clients.Add(udpClient);
                    // Receiving starts before the send so a quick reply is not missed.
                    udpClient.BeginReceive(AsyncCallback, udpClient);
                    udpClient.Send(new byte[] { 1, 0, 0, 8, 0, 0, 0, 1 }, 8, new IPEndPoint(IPAddress.Broadcast, 4800));
                    Thread.Sleep(10);
                }
                catch (Exception e)
                {
                    EventsLogger.Error(this, e, $"BindException {ip}");
                }
            }
            // The clients stay open for the timeout so their callbacks can still deliver replies,
            // and are closed afterwards.
            Thread.Sleep(timeout);
            foreach (var client in clients)
                client.Close();
        }
        private void AsyncCallback(IAsyncResult ar)
        {
            var endPoint = new IPEndPoint(IPAddress.Any, 0);
            if (!(ar.AsyncState is UdpClient client))
                return;

            // Each datagram becomes one Moxa and raises the event; receiving is then restarted for
            // further replies.
            try
            {
                var device = new Moxa(new MemoryStream(client.EndReceive(ar, ref endPoint)));
                OnDeviceFinded(device);
            }
            catch (ObjectDisposedException)
            {
                return;
            }
            catch (Exception e)
            {
                EventsLogger.Error(this, e, $"ReceiveException {endPoint}");
            }
            try
            {
                client.BeginReceive(AsyncCallback, client);
            }
            catch (ObjectDisposedException)
            {
            }
            catch (Exception e)
            {
                EventsLogger.Error(this, e, $"ReceiveException {endPoint}");
            }
        }
        /// <summary>
        /// Событие, которое возникает при нахождении устройства.
        /// </summary>
        public event FindDeviceEventHandler DeviceFinded;
        /// <summary>
        /// Вызывает событие DeviceFinded.
        /// </summary>
        /// <param name="device">Найденное устройство.</param>
        protected virtual void OnDeviceFinded(Moxa device)
        {
            DeviceFinded?.Invoke(this, device);
        }

    }
}
