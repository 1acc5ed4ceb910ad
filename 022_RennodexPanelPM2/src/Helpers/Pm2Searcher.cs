using System.IO.Ports;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common;

namespace Rennodex.Panel.PM2.Helpers
{
    /// <summary>
    /// Looks for PM2 chromatographs on the serial ports: each port gets the heartbeat frame (packet 0,
    /// no body) and a port that answers with the chromatograph's keep-alive frame (packet 0x7F) within
    /// the answer time is reported.
    /// </summary>
    internal static class Pm2Searcher
    {
        private const int BaudRate = 9600;
        private const int AnswerTime = 1000;
        private const byte IsAliveId = 0;
        private const byte ChromatographIsAliveId = 0x7F;

        public static void Search(Action<ConnectionParameters> findedAction)
        {
            foreach (var portName in SerialPort.GetPortNames())
            {
                try
                {
                    if (Probe(portName))
                    {
                        findedAction(new ConnectionParameters
                        {
                            ConnectionType = ConnectionType.Com,
                            ComPortName = portName,
                            SerialPortBaudRate = BaudRate,
                            DeviceType = DeviceType.Chromatographic,
                            PluginId = Plugin.Id
                        });
                    }
                }
                catch (Exception e)
                {
                    EventsLogger.Info(nameof(Pm2Searcher), "{0}: {1}", portName, e.Message);
                }
            }
        }

        private static bool Probe(string portName)
        {
            using (var port = new SerialPort(portName, BaudRate) { ReadTimeout = AnswerTime, WriteTimeout = AnswerTime })
            {
                port.Open();
                // Length byte 1 (the id only), then the id.
                port.Write(new byte[] { 1, IsAliveId }, 0, 2);
                var end = DateTime.UtcNow.AddMilliseconds(AnswerTime);
                var received = new List<byte>();
                while (DateTime.UtcNow < end)
                {
                    try
                    {
                        received.Add((byte)port.ReadByte());
                    }
                    catch (TimeoutException)
                    {
                        break;
                    }
                    // Whole frames are looked at one after another.
                    while (received.Count > 1 && received.Count >= received[0] + 1)
                    {
                        if (received[1] == ChromatographIsAliveId)
                            return true;
                        received.RemoveRange(0, received[0] + 1);
                    }
                }
                return false;
            }
        }
    }
}
