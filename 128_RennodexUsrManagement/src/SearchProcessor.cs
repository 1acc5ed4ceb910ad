/*
 * Discovers devices over UDP broadcast in two rounds. A search command goes out, and each search
 * response triggers a read-configuration request to that device's MAC. Each configuration reply
 * then becomes a Usr passed to the caller's callback. One SearchBundle carries the socket,
 * callback and broadcast endpoint through every asynchronous receive, and its IsClosed flag stops
 * the receive loop once the search window ends.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.UsrManagement
{
    class SearchBundle
    {
        /// <summary>
        /// Set by Close and read in DataReceived, which run on separate callbacks.
        /// </summary>
        public volatile bool IsClosed;
        public UdpClient Client { get; set; }
        public Action<Usr> FindedAction { get; set; }
        public IPEndPoint MulticastEndPoint { get; set; }

        public void Close()
        {
            IsClosed = true;
            Client.Close();
        }
    }

    public static class UsrProcessor
    {
        private const int MulticastPort = 1500;
        private static readonly PacketSerializer<byte> PacketSerializer;
        private static readonly SearchResponsePacket SearchResponsePacket = new SearchResponsePacket();
        const int ReceiveTimeout = 5000;

        static UsrProcessor()
        {
            // Only SearchResponsePacket is registered under the UsrHeaderPacket header. Datagrams
            // for which Deserialize yields null fall back to the ConfigPacket path in ProcessData.
            PacketSerializer = new PacketSerializer<byte>(() => new UsrHeaderPacket(),
                new IPacket<byte>[]
                {
                    SearchResponsePacket
                });
        }

        public static void Search(Action<Usr> finded)
        {
            var multicastEndPoint = new IPEndPoint(IPAddress.Broadcast, MulticastPort);
            var udpClient = new UdpClient(new IPEndPoint(IPAddress.Any, 0)) { EnableBroadcast = true };

            var searchBundle = new SearchBundle
            {
                Client = udpClient,
                FindedAction = finded,
                MulticastEndPoint = multicastEndPoint
            };

            // Close is handed to DelayHelper with ReceiveTimeout to end the search window even if
            // nothing answers. Receiving is armed before the broadcast goes out, so an early reply
            // is not missed.
            DelayHelper.Run(ReceiveTimeout, searchBundle.Close);
            udpClient.BeginReceive(DataReceived, searchBundle);
            WritePacket(udpClient, multicastEndPoint, new SearchCommandPacket());
        }

        private static void WritePacket(UdpClient udpClient, IPEndPoint multicastEndPoint, IPacket<byte> packet)
        {
            using (var ms = new MemoryStream())
            {
                PacketSerializer.Serialize(ms, packet);
                var bytes = new byte[ms.Length + 1];
                ms.Position = 0;
                ms.Read(bytes, 0, bytes.Length);
                // Appends a checksum: the low byte of the sum of every byte after the leading
                // header marker, each taken modulo 255. For FF 03 01 the trailer is 3 + 1 = 4, and
                // a sum of 300 would store 44.
                bytes[bytes.Length - 1] = (byte)bytes.Skip(1).Take((int)ms.Length - 1).Sum(b => b % 255);

                udpClient.Send(bytes, bytes.Length, multicastEndPoint);
            }
        }

        private static void DataReceived(IAsyncResult ar)
        {
            var searchBundle = (SearchBundle)ar.AsyncState;
            // Placeholder only; EndReceive overwrites it with the sender's endpoint.
            var multicastEndPoint = new IPEndPoint(IPAddress.Any, 5000);

            byte[] data = null;
            try
            {
                // Failures here, such as a receive completing after Close disposed the socket,
                // leave data null.
                data = searchBundle.Client.EndReceive(ar, ref multicastEndPoint);
            }
            catch
            {

            }

            if (searchBundle.IsClosed)
                return;

            try
            {
                // The next receive is armed before processing, so a malformed datagram, whose
                // exception is swallowed below, does not end listening.
                searchBundle.Client.BeginReceive(DataReceived, searchBundle);
                if (data == null || data.All(b => b == 0))
                    return;

                ProcessData(searchBundle, data);
            }
            catch
            {
                return;
            }
        }

        private static void ProcessData(SearchBundle bundle, byte[] data)
        {
            using (var ms = new MemoryStream(data))
            {
                var packet = PacketSerializer.Deserialize(ms);

                // A datagram longer than 10 bytes that the serializer returns null for is reread
                // from offset 0 as a configuration reply. Devices whose name is empty are dropped.
                if (packet == null && data.Length > 10)
                {
                    ms.Position = 0;
                    var readerWrapper = new ReaderWrapper(ms, "", ReverseFlag.None);
                    var configPacket = new ConfigPacket();
                    configPacket.Serialize(readerWrapper);
                    var usr = configPacket.ToUsr();
                    if (usr != null && !string.IsNullOrEmpty(usr.Name))
                    {
                        bundle.FindedAction(usr);
                    }
                    return;
                }

                if (packet is SearchResponsePacket searchResponsePacket)
                {
                    WritePacket(bundle.Client, bundle.MulticastEndPoint, new ReadConfigurationPacket {MacAddress = searchResponsePacket.MacAddress});
                }
            }
        }

        private static Usr ToUsr(this ConfigPacket packet)
        {
            return new Usr
            {
                IpAddress = packet.ulStaticIP,
                Name = packet.ucModName.Trim('\0'),
                Port = packet.usTelnetLocalPort,
                MacAddress = string.Join("", packet.ucUserMAC.Select(b => b.ToString("X2"))),
            };
        }
    }
}
