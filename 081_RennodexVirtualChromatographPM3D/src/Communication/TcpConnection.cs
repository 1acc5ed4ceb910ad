/*
 * A TCP Client exposed through ILcTcpConnection. The interface's Ip and Port read and write the
 * base properties, and its Connected and Disconnected events add and remove handlers on the base
 * events.
 */
using System;
using Rennodex.Panel.Common.Communication;
using Rennodex.VirtualChromatograph.Common.Interfaces;
using System.Net;

namespace Rennodex.VirtualChromatograph.PM3Devices.Communication
{
   // ReSharper disable once InconsistentNaming
   internal class TcpConnection : ClientTcp, ILcTcpConnection
   {
      #region Implementation of ILcTcpConnection

      IPAddress ILcTcpConnection.Ip { get => Ip; set => Ip = value; }
      int ILcTcpConnection.Port { get => Port; set => Port = value; }

      #endregion

      #region Implementation of ILcConnection

      event EventHandler ILcConnection.Connected { add => base.Connected += value; remove => base.Connected -= value; }
      event EventHandler ILcConnection.Disconnected { add => base.Disconnected += value; remove => base.Disconnected -= value; }

      #endregion

      /// <summary>
      /// The prepare action is passed unchanged to ClientTcp.
      /// </summary>
      public TcpConnection(Action<Client> prepareAction) : base(prepareAction)
      {
      }
   }
}
