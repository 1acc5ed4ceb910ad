/*
 * Holds a connected client's Ip and whether it is flagged as the panel data manager.
 */
using Rennodex.Panel3.Communication;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System.Net.WebSockets;

namespace Rennodex.Panel3.Communication
{
    class ClientData
    {
        public string Ip { get; set; }
        public bool IsPanelDataManager { get; set; }
    }

}
