/*
 * Adapts ClientTcp to ILcTcpConnection. Explicit interface members forward Ip, Port and the
 * Connected/Disconnected events to the base class, so these members are reached only through the
 * interface.
 */
using System;
using System.Net;
using Rennodex.Panel.Common.Communication;
using Rennodex.VirtualChromatograph.Common.Interfaces;

namespace Rennodex.VirtualChromatograph.Rennodex.Helpers
{
    public class TcpConnection : ClientTcp, ILcTcpConnection
    {
        public TcpConnection()
            : base(client => { })
        {
        }

        #region ILcTcpConnection Members

        IPAddress ILcTcpConnection.Ip
        {
            get { return base.Ip; }
            set { base.Ip = value; }
        }

        int ILcTcpConnection.Port
        {
            get { return base.Port; }
            set { base.Port = value; }
        }

        #endregion

        #region ILcConnection Members

        event EventHandler ILcConnection.Connected
        {
            // Subscriptions go straight to the base event, so handlers see the sender and
            // arguments ClientTcp raises.
            add { base.Connected += value; }
            remove { base.Connected -= value; }
        }

        event EventHandler ILcConnection.Disconnected
        {
            add { base.Disconnected += value; }
            remove { base.Disconnected -= value; }
        }

        #endregion
    }
}
