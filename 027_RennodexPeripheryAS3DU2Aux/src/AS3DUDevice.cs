/*
 * Adapts the AS3DU2 device for this plugin. It turns on hardware start in the configuration and
 * hands each received channel frame to the connection's frame check. It disposes that connection
 * when the channel disconnects or the device itself is disposed.
 */
namespace Rennodex.Periphery.AS3DU2Aux
{
    using Rennodex.Panel.Peripheral.Common;
    using Rennodex.Periphery.Connection;
    using AS2M;

    public class AS3DUDevice : AS3DU2.AS3DUDevice
    {
        public AS3DUDevice(IPeripheralCommunication communication, string deviceId, string name, IPeripheralStorage? storage = null) : base(communication, deviceId, name, storage)
        {
            // IsHardwareStart is set only when the base Config is an AS3DU2.AS3DUConfig; any other
            // config type is left unchanged.
            if (base.Config is AS3DU2.AS3DUConfig config)
            {
                config.IsHardwareStart = true;
            }
        }

        private void SendData(byte[] data)
        {
            // Wraps the payload with a CRC before it goes to the channel.
            Communication.Channel.SendData(data.WrapCadrByCrc());
        }

        protected override void ChannelDataReceived(byte[] obj)
        {
            // Data that arrives before a connection exists is dropped.
            if (AS3DUConnection is null) return;

            AS3DUConnection.ConnectionCheckCadr(obj);
        }

        protected override void ChannelConnected(IPeripheralChannel channel, bool isConnected)
        {
            if (!isConnected)
            {
                // The connection is released before the base class handles the disconnect.
                AS3DUConnection?.Dispose();
            }

            base.ChannelConnected(channel, isConnected);
        }

        protected override void OnStartAnalysis(int startChannel)
        {
            Log(AS2M.Properties.Resources.AnalysisStartOnChannel_0_, false, startChannel);
            base.OnStartAnalysis(startChannel);
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            // The connection is disposed after the base cleanup has run.
            AS3DUConnection?.Dispose();
        }
    }
}
