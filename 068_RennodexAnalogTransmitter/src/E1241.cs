/*
 * Wraps the MXIO library calls for one analog output module, reading and writing the range, on/off
 * status and raw value of a single channel at a time through the handle held by the base
 * connection. Every device call runs inside lock(this), so calls on one instance reach the library
 * one at a time, and each stores the library's return code in LastResult, where the code treats
 * zero as success.
 */
using Rennodex.AnalogTransmitter.Connection;
using Rennodex.Converter.Logger;

namespace Rennodex.AnalogTransmitter
{
    /// <summary>
    /// Драйвер для устройства E1241 через Mxio
    /// </summary>
    public class E1241 : MxioConnection
    {
        public E1241()
        {
            // The initialization return code is kept in LastResult, the same place every later
            // call reports to.
            LastResult = MOXA_CSharp_MXIO.MXIO_CS.MXEIO_Init();
        }

        public bool TryGetChannelRange(int channelIndex, out int range)
        {
            // Range stays 0 whenever false is returned, whether from no connection or a nonzero
            // library result.
            range = 0;
            if (!IsConnected)
                return false;

            lock (this)
            {
                var values = new ushort[1];
                // Asks for one entry starting at channelIndex; the index is cast to byte, so an
                // index above 255 wraps around.
                LastResult = MOXA_CSharp_MXIO.MXIO_CS.E1K_AO_GetRanges(ConnectionHandle, (byte)channelIndex, 1, values);
                if (LastResult != 0) return false;
                range = values[0];
                return true;
            }
        }

        public void SetChannelRange(int channelIndex, int range)
        {
            if (!IsConnected) return;
            lock (this)
            {
                LastResult = MOXA_CSharp_MXIO.MXIO_CS.E1K_AO_SetRanges(ConnectionHandle, (byte)channelIndex, 1, new[] { (ushort)range });
            }
        }

        public bool TryGetChannelIsActive(int channelIndex, out bool isActive)
        {
            isActive = false;
            if (!IsConnected) return false;
            var values = new ushort[1];
            lock (this)
            {
                LastResult = MOXA_CSharp_MXIO.MXIO_CS.E1K_AO_GetChannelStatuses(ConnectionHandle, (byte)channelIndex, 1, values);
                if (LastResult != 0) return false;
                // Any nonzero status word counts as active.
                isActive = values[0] > 0;
                return true;
            }
        }

        public void SetChannelIsActive(int channelIndex, bool isActive)
        {
            if (!IsConnected) return;

            EventsLogger.Info(this, $"Set Channel-{channelIndex} Activity-{isActive}");

            lock (this)
            {
                LastResult = MOXA_CSharp_MXIO.MXIO_CS.E1K_AO_SetChannelStatuses(ConnectionHandle, (byte)channelIndex, 1,
                    new[] { (ushort)(isActive ? 1 : 0) });
            }
        }

        public void SetValue(int channelIndex, ushort value)
        {
            lock (this)
            {
                // Writes one raw word to the channel; the return code is kept in LastResult and
                // not checked here.
                LastResult = MOXA_CSharp_MXIO.MXIO_CS.E1K_AO_WriteRaws(ConnectionHandle, (byte)channelIndex, 1,
                      new[] { value });
            }
        }

        public bool TryGetValue(int channelIndex, out ushort value)
        {
            value = 0;
            if (!IsConnected) return false;
            var values = new ushort[1];
            lock (this)
            {
                LastResult = MOXA_CSharp_MXIO.MXIO_CS.E1K_AO_ReadRaws(ConnectionHandle, (byte)channelIndex, 1, values);
                if (LastResult != 0) return false;
                value = values[0];
                return true;
            }
        }

        protected override void OnConnected()
        {

        }
    }
}
