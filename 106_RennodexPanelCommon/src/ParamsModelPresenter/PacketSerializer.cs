using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Rennodex.Panel.Common.ParamsModelPresenter
{
    /// <summary>
    /// Writes packets as header + body and reads them back into the registered packet instances,
    /// chosen by the header Id.
    /// </summary>
    public class PacketSerializer<T>
    {
        private readonly Func<HeaderPacket<T>> _headerFactory;
        private readonly IPacket<T>[] _packets;

        public PacketSerializer(Func<HeaderPacket<T>> headerFactory, params IPacket<T>[] packets)
        {
            _headerFactory = headerFactory;
            _packets = packets ?? Array.Empty<IPacket<T>>();
        }

        /// <summary>
        /// Which parts go in reversed byte order.
        /// </summary>
        public ReverseFlag Reverse { get; set; }

        /// <summary>
        /// Handed to the packets through the wrappers.
        /// </summary>
        public string ProtocolVersion { get; set; }

        private ReverseFlag HeaderReverse => Reverse & (ReverseFlag.Header | ReverseFlag.Id);

        private ReverseFlag BodyReverse => Reverse & ReverseFlag.Client;

        public void Serialize(Stream stream, params IPacket<T>[] packets)
        {
            foreach (var packet in packets)
            {
                using (var body = new MemoryStream())
                {
                    packet.Serialize(new WriterWrapper(body, ProtocolVersion, BodyReverse));

                    var header = _headerFactory();
                    header.Id = packet.Id;
                    header.Length = (byte)body.Length;
                    header.Serialize(new WriterWrapper(stream, ProtocolVersion, HeaderReverse));

                    body.Position = 0;
                    body.CopyTo(stream);
                }
            }
        }

        /// <summary>
        /// Reads one packet from the stream position into its registered instance and returns it;
        /// null when no registered packet has the Id read.
        /// </summary>
        public IPacket<T> Deserialize(Stream stream)
        {
            var header = _headerFactory();
            header.Serialize(new ReaderWrapper(stream, ProtocolVersion, HeaderReverse));

            var candidates = _packets.Where(p => EqualityComparer<T>.Default.Equals(p.Id, header.Id)).ToArray();
            if (candidates.Length == 0)
            {
                return null;
            }

            var wrapper = new ReaderWrapper(stream, ProtocolVersion, BodyReverse);
            var packet = candidates[0] is IExtraIdPacket<T> extraIdPacket
                ? extraIdPacket.SelectPacket(candidates, wrapper)
                : candidates[0];
            packet?.Serialize(wrapper);
            return packet;
        }
    }
}
