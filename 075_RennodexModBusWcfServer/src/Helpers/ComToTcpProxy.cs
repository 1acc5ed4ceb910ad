/*
 * Bridges one serial port to one TCP endpoint by relaying raw bytes in both directions. Each chunk
 * received on the serial side is written to the TCP connection, and each chunk from TCP is written
 * to the serial port. The constructor configures and opens the serial client first, then the TCP
 * client. A chunk that arrives while the other side is not connected is dropped, not queued, so
 * nothing is replayed after a reconnect.
 */
using System;
using System.Net;
using Rennodex.Panel.Common.Communication;

namespace Rennodex.ModBusWcfServer.Helpers
{



    public class ComToTcpProxy
    {
        #region [Public Methods]

        #region Constructors + R4Target

        /// <summary>
        /// Opens both links at once; there is no separate start or stop call on this type.
        /// </summary>
        public ComToTcpProxy(ComPort comPort, IPEndPoint tcpEndPoint)
        {
            _comPort = comPort.Port;
            _tcpEndPoint = tcpEndPoint;
            _comClient = new ClientCom();
            _comClient.DataReceived2 += ComClientDataReceived;
            _comClient.BaudRate = comPort.BaudRate;
            _comClient.Port = comPort.Port;
            _comClient.StopBits = comPort.StopBits;
            _comClient.DataBits = comPort.DataBits;
            _comClient.Parity = comPort.Parity;
            _comClient.Open();

            _tcpClient = new ClientTcp(client => { });
            _tcpClient.DataReceived2 += TcpClientDataReceived;
            _tcpClient.Port = tcpEndPoint.Port;
            _tcpClient.Ip = tcpEndPoint.Address;
            _tcpClient.Open();
        }
        #endregion
        #endregion

        #region [Private Methods]

        private void TcpClientDataReceived(Client arg1, ArraySegment<byte> data)
        {
            // The incoming chunk is discarded here rather than buffered.
            if (!_comClient.IsConnected)
            {
                return;
            }
            _comClient.Write(data);
        }

        private void ComClientDataReceived(Client arg1, ArraySegment<byte> data)
        {
            // Serial data that arrives while the TCP side is down is lost.
            if (!_tcpClient.IsConnected)
            {
                return;
            }
            _tcpClient.Write(data);
        }
        #endregion

        #region [Fields]

        private readonly string _comPort;

        private readonly IPEndPoint _tcpEndPoint;

        private readonly ClientCom _comClient;

        private readonly ClientTcp _tcpClient;
        #endregion
    }
}
