/*
 * Wraps another Client so that a second consumer can share the same link. Writes, Refresh,
 * OpenSync and IsConnected go to the inner client. Its data, connect, disconnect and failure
 * events are re-raised as this wrapper's own.
 */
using System;
using Rennodex.Panel.Common.Communication;

namespace Rennodex.VirtualChromatograph.PM3Devices.Communication
{
    internal class ClientWrapper : Client
    {
        private readonly Client _client;

        public ClientWrapper(Action<Client> prepareAction, Client client) : base(prepareAction)
        {
            _client = client;
            _client.DataReceived1 += RaiseDataReceived1;
            _client.Connected += (sender, args) => RaiseConnected();
            _client.Disconnected += (sender, args) => RaiseDisconnected();
            _client.ConnectionFailed += (sender, args) => RaiseConnectionFailed();
        }

        /// <summary>
        /// Reports success without touching the inner client; only OpenSync reaches it.
        /// </summary>
        public override bool Open() => true;

        public override bool OpenSync() => _client.OpenSync();

        public override void Refresh()
        {
            _client.Refresh();
        }

        public override bool IsConnected => _client.IsConnected;

        public override void Write(byte[] data)
        {
            _client.Write(data);
        }

        public override void Write(ArraySegment<byte> data)
        {
            _client.Write(data);
        }

        protected override string GetConnectionInfo() => "HPLC PM3 COnnection";
    }
}
