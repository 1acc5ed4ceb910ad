/*
 * Finds devices on the local network by sending an ASCII greeting as a UDP broadcast and
 * collecting the JSON replies until the timeout closes the socket. Search opens a client on a free
 * port and hands DelayHelper the timeout with bundle.Close. It then starts an asynchronous receive
 * before sending, so a quick reply is not lost. Search returns at once; each reply arrives later
 * in DataReceived on a receive thread. There it becomes an MsdHeader stamped with the sender's IP
 * and goes to the caller's callback, and the receive is started again. SearchBundle is the state
 * shared by Search, the timed close and the callback.
 */
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.Common.Primitives.Helpers;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Rennodex.Panel.MSD.Helpers
{
    class SearchBundle
    {
        public UdpClient Client { get; set; }
        public Action<MsdHeader> FindedAction { get; set; }
        public IPEndPoint MulticastEndPoint { get; set; }
        /// <summary>
        /// Set before the socket is closed, so the callback on another thread can treat the
        /// resulting receive failure as the normal end of the search rather than an error.
        /// </summary>
        public volatile bool IsClosed = false;
        public void Close()
        {
            IsClosed = true;
            Client.Close();
        }
    }

    public static class MsdSearcher
    {
        const int MulticastPort = 80;
        const int ReceiveTimeout = 5000;
        static readonly PacketSerializer<byte> PacketSerializer;

        public static void Search(Action<MsdHeader> finded)
        {
            var multicastEndPoint = new IPEndPoint(IPAddress.Broadcast, MulticastPort);
            var udpClient = new UdpClient(new IPEndPoint(IPAddress.Any, 0)) { EnableBroadcast = true };

            var bundle = new SearchBundle()
            {
                Client = udpClient,
                FindedAction = finded,
                MulticastEndPoint = multicastEndPoint
            };

            DelayHelper.Run(ReceiveTimeout, bundle.Close);

            try
            {
                // Started before the send so that no reply arrives while nothing is listening.
                udpClient.BeginReceive(DataReceived, bundle);
                SendMessage(udpClient, multicastEndPoint, "Hello!");
            }
            catch (Exception e)
            {
                EventsLogger.Error(nameof(MsdSearcher), e, nameof(Search));
            }
        }

        private static void SendMessage(UdpClient udpClient, IPEndPoint multicastEndPoint, string message)
        {
            Byte[] sendBytes = Encoding.ASCII.GetBytes(message);
            udpClient.Send(sendBytes, sendBytes.Length, multicastEndPoint);
        }

        private static void DataReceived(IAsyncResult ar)
        {
            var bundle = (SearchBundle) ar.AsyncState;
            
            // EndReceive replaces this endpoint with the sender's; its initial port does not
            // matter.
            IPEndPoint ip = new IPEndPoint(IPAddress.Any, ReceiveTimeout);

            byte[] bytes = null;
            try
            {
                bytes = bundle.Client.EndReceive(ar, ref ip);
            }
            catch (Exception ex)
            {
                // After Close, EndReceive fails on the disposed client; the search is over, so
                // nothing is logged.
                if(bundle.IsClosed)
                    return;
                EventsLogger.Debug(nameof(MsdSearcher), ex.Message);
            }
            if (bytes != null)
            {
                try
                {
                    // A reply that is not valid JSON for MsdHeader is logged and skipped, and
                    // listening continues.
                    var header = bytes.JsonDeserializeFromByteArray<MsdHeader>();
                    header.ip = ip.Address.ToString();
                    bundle.FindedAction?.Invoke(header);
                }
                catch (Exception ex)
                {
                    EventsLogger.Error(nameof(MsdSearcher), ex, "");
                }
            }
            // Once closed, no new receive is started, which ends the callback chain.
            if (bundle.IsClosed)
                return;
            try
            {
                bundle.Client.BeginReceive(DataReceived, bundle);
            }
            catch (Exception ex)
            {
                if (!bundle.IsClosed)
                    EventsLogger.Error(nameof(MsdSearcher), ex, nameof(UdpClient.BeginReceive));
            }
        }
    }
}
