/*
 * Splits the byte stream from each local client into frames that begin with 0xC0 and end with
 * 0xC1, and forwards whole frames instead of raw chunks. FramedProxy keeps one
 * StupidFrameProcessor per connected ClientStream. ServerClientConnected creates the processor,
 * ServerDataReceived feeds it, and ServerClientDisconnected removes it. When a processor completes
 * a frame, it calls ServerClientPacketReaded. That method sends the frame to the remote side or,
 * if the reverse callback accepts it, to the other local clients. Data coming from the remote side
 * still goes through TcpProxy unchanged.
 */
using System;
using System.Collections.Concurrent;
using System.Net;


namespace Rennodex.Panel.Common.Communication
{
    /// <summary>
    /// Assembles frames for one stream in a 100 KiB buffer and hands each finished frame to
    /// PacketReaded.
    /// </summary>
    class StupidFrameProcessor
    {
        private readonly byte[] _receiveBuffer = new byte[1024 * 100];
        public const byte FrameBof = 0xC0;
        public const byte FrameEof = 0xC1;
        public const byte FrameEscape = 0x7D;
        public const byte FrameEscapeMask = 0x20;

        /// <summary>
        /// Next write index into _receiveBuffer, or -1 after Reset. It starts at 0, so bytes that
        /// arrive before the first 0xC0 are stored as well.
        /// </summary>
        private int _position;

        public void Read(ArraySegment<byte> data)
        {
            if (data.Array == null) {
                return;
            }

            for (int i = data.Offset; i < data.Offset + data.Count; i++)
            {
                byte b = data.Array[i];

                switch (b)
                {
                    case FrameBof:
                        // A start byte always begins a new frame at index 0, and any partial frame
                        // is discarded.
                        _position = 0;
                        _receiveBuffer[_position++] = b;
                        break;
                    case FrameEof:
                        // The end byte needs room for itself and a possible pad byte, hence the
                        // Length - 2 limit. A position of -1 means no frame is open, so nothing is
                        // delivered.
                        if (_position < 0 || _position > _receiveBuffer.Length - 2)
                        {
                            Reset();
                            break;
                        }

                        _receiveBuffer[_position++] = b;

                        // Pads odd-length frames to an even length. C0 01 C1 leaves _position at
                        // 3, so a 00 is added and the 4 bytes C0 01 C1 00 are delivered. C0 01 02
                        // C1 is delivered as it is.
                        if (_position % 2 != 0)
                            _receiveBuffer[_position++] = 0x00;

                        // The segment is a view over _receiveBuffer, not a copy, so the next start
                        // byte overwrites its bytes. _position is not reset here.
                        var data1 = new ArraySegment<byte>(_receiveBuffer, 0, _position); 
                        PacketReaded(data1, this);
                        break;
                    // Every byte other than 0xC0 and 0xC1, including 0x7D, is stored exactly as
                    // received.
                    default:
                        if (_position >= 0)
                        {
                            // A frame that outgrows the buffer is abandoned, and later bytes are
                            // ignored until the next 0xC0.
                            if (_position < _receiveBuffer.Length)
                                _receiveBuffer[_position++] = b;
                            else
                                Reset();
                        }
                        break;
                }
            }
        }

        public Action<ArraySegment<byte>, StupidFrameProcessor> PacketReaded { get; set; }

        public void Reset()
        {
            _position = -1;
        }

        public ClientStream ClientStream { get; set; }


    }


    public class FramedProxy : TcpProxy
    {
        /// <summary>
        /// One frame processor per local client stream, added on connect and removed on disconnect.
        /// </summary>
        ConcurrentDictionary<ClientStream, StupidFrameProcessor> _clients = new ConcurrentDictionary<ClientStream, StupidFrameProcessor>();
        private readonly Func<ClientReverseArgs, bool> _clientReverse;


        /// <summary>
        /// Allows at most 3 local clients. When clientReverse is given, it decides for each frame
        /// whether the frame goes back to the other local clients.
        /// </summary>
        public FramedProxy(IPEndPoint localEndPoint, IPEndPoint remoteEndPoint, Func<ClientReverseArgs, bool> clientReverse = null) : base(localEndPoint, remoteEndPoint, 3)
        {
            _clientReverse = clientReverse;
        }

        protected override void ServerDataReceived(ArraySegment<byte> data, ClientStream clientStream)
        {

            StupidFrameProcessor stream;
            // The base method is not called, so raw chunks are never forwarded and only complete
            // frames leave through ServerClientPacketReaded. Data from a stream that has no
            // processor is dropped.
            if (_clients.TryGetValue(clientStream, out stream))
            {
                stream.Read(data);
            }
        }

        protected override void ServerClientDisconnected(object sender, ClientStream clientstream)
        {

            base.ServerClientDisconnected(sender, clientstream);
            StupidFrameProcessor pf;
            if (_clients.TryRemove(clientstream, out pf))
            {
                // Detaches the proxy's handler from the removed processor.
                pf.PacketReaded = null;
            }

        }

        protected override void ServerClientConnected(object sender, ClientStream clientStream)
        {
            base.ServerClientConnected(sender, clientStream);

            var st = new StupidFrameProcessor() { PacketReaded = ServerClientPacketReaded, ClientStream = clientStream };

            // The indexer replaces any earlier processor stored for the same stream.
            _clients[clientStream] = st;


        }

        void ServerClientPacketReaded(ArraySegment<byte> data, StupidFrameProcessor stupidFrameProcessor)
        {
            // The keep-alive timer is refreshed once per whole frame, not once per chunk.
            Alive();

            if (_clientReverse != null)
            {
                if (_clientReverse(new ClientReverseArgs() { Data = data, ClientStream = stupidFrameProcessor.ClientStream }))
                {
                    
                    // Writes to the local clients with a filter that excludes the sending stream,
                    // and skips the remote side.
                    Server.Write(data, stream => stream != stupidFrameProcessor.ClientStream);
                    return;
                }
            }

            Client.Write(data);
        }
    }
}
