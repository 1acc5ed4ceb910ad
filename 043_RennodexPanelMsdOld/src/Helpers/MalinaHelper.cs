using System;
using System.Net;
using System.Net.Sockets;
using Rennodex.Converter.Logger;

namespace Rennodex.Panel.MsdOld
{
    /// <summary>
    /// The touch screen computer (Raspberry Pi) beside the detector: found by its SSH port at the detector's
    /// address. Its address settings are changed on the computer itself (138's parameters there), so here they
    /// read as the address it was found at and are not written.
    /// </summary>
    internal class MalinaHelper
    {
        private const int SshPort = 22;
        private const int ProbeTimeout = 1000;
        private readonly IPAddress _address;

        public bool MalinaExists { get; }

        public MalinaHelper(IPAddress address)
        {
            _address = address;
            MalinaExists = Probe(address);
        }

        private static bool Probe(IPAddress address)
        {
            try
            {
                using (var client = new TcpClient())
                {
                    return client.ConnectAsync(address, SshPort).Wait(ProbeTimeout) && client.Connected;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public string IpAddress
        {
            get { return _address.ToString(); }
            set { EventsLogger.Info(this, "The address of the touch screen computer is set on the computer itself ({0})", value); }
        }

        public string Gateway
        {
            get { return null; }
            set { EventsLogger.Info(this, "The gateway of the touch screen computer is set on the computer itself ({0})", value); }
        }
    }
}
