/*
 * Maps a device configuration reply onto properties, field by field, in the exact wire order of
 * Serialize. The same method fills the object when given a reading wrapper and emits it when given
 * a writing one. The packet has no header of its own: ProcessData reads it from the start of a
 * datagram that the header-based serializer returned null for, then turns it into a Usr. Changing
 * the order, width or type of any call shifts every later field and breaks parsing.
 */
using System.Linq;
using System.Net;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.UsrManagement
{
    public class ConfigPacket : NotifyPropertyChanged, IPacket<byte>
    {
        public void Serialize(Wrapper wrapper)
        {
            // Fields are consumed one after another with no offsets, so position alone identifies
            // each value.
            wrapper.AsByte(() => ucSequenceNum, b => ucSequenceNum = b);
            wrapper.AsByte(() => ucCRC, b => ucCRC = b);
            wrapper.AsByte(() => ucVersion, b => ucVersion = b);
            wrapper.AsByte(() => ucFlags, b => ucFlags = b);
            wrapper.AsUInt16(() => usLocationURLPort, u => usLocationURLPort = u);
            wrapper.AsUInt16(() => usHTTPServerPort, u => usHTTPServerPort = u);
            wrapper.AsByte(() => ucUserFlag, b => ucUserFlag = b);
            wrapper.AsBytes(4, () => ulStaticIP.GetAddressBytes().Reverse().ToArray(),
                bytes => ulStaticIP = new IPAddress(bytes.Reverse().ToArray()));
            wrapper.AsBytes(4, () => ulGatewayIP.GetAddressBytes().Reverse().ToArray(),
                bytes => ulGatewayIP = new IPAddress(bytes.Reverse().ToArray()));
            wrapper.AsBytes(4, () => ulSubnetMask.GetAddressBytes().Reverse().ToArray(),
                bytes => ulSubnetMask = new IPAddress(bytes.Reverse().ToArray()));
            // Strings take fixed widths: 16 for the module name, 6 each for the user name and
            // password, and 30 for the telnet URL. ToUsr trims NUL characters from the module name
            // read here.
            wrapper.AsString(16, () => ucModName, s => ucModName = s);
            wrapper.AsString(6, () => username, s => username = s);
            wrapper.AsString(6, () => password, s => password = s);
            wrapper.AsByte(() => ucNetSendTime, b => ucNetSendTime = b);
            wrapper.AsUInt16(() => uiId, obj => uiId = obj);
            wrapper.AsByte(() => ucIdType, b => ucIdType = b);
            // The user MAC and the reserved block are raw arrays of 6 and 8 bytes. ucUserMAC later
            // becomes the hex MacAddress text of the Usr.
            wrapper.AsBytes(6, () => ucUserMAC, bytes => ucUserMAC = bytes);
            wrapper.AsBytes(8, () => ucReserved, bytes => ucReserved = bytes);
            wrapper.AsUInt32(() => ulBaudRate, u => ulBaudRate = u);
            wrapper.AsByte(() => ucDataSize, b => ucDataSize = b);
            wrapper.AsByte(() => ucParity, b => ucParity = b);
            wrapper.AsByte(() => ucStopBits, b => ucStopBits = b);
            wrapper.AsByte(() => ucFlowControl, b => ucFlowControl = b);
            wrapper.AsUInt32(() => ulTelnetTimeout, u => ulTelnetTimeout = u);
            wrapper.AsUInt16(() => usTelnetLocalPort, obj => usTelnetLocalPort = obj);
            wrapper.AsUInt16(() => usTelnetRemotePort, obj => usTelnetRemotePort = obj);
            wrapper.AsString(30, () => uiTelnetURL, s => uiTelnetURL = s);
            // Uses the same reversed octet order as the static, gateway and subnet fields above.
            wrapper.AsBytes(4, () => ulTelnetIPAddr.GetAddressBytes().Reverse().ToArray(),
                bytes => ulTelnetIPAddr = new IPAddress(bytes.Reverse().ToArray()));
            wrapper.AsByte(() => ucFlags1, b => ucFlags1 = b);
            wrapper.AsByte(() => ucWorkMode, b => ucWorkMode = b);
            wrapper.AsUInt32(() => uiPackLen, u => uiPackLen = u);
            wrapper.AsByte(() => ucPackTime, b => ucPackTime = b);
            wrapper.AsByte(() => ucTimeCount, b => ucTimeCount = b);
            wrapper.AsByte(() => TCPServerType, b => TCPServerType = b);
            wrapper.AsUInt32(() => ucReserved1, u => ucReserved1 = u);
        }

        /// <summary>
        /// Id and MaxLength only satisfy IPacket. This type is not registered with UsrProcessor's
        /// serializer and is parsed directly through ReaderWrapper.
        /// </summary>
        public byte Id { get; set; }
        public byte MaxLength { get; set; }

        public event System.EventHandler Updated;
        public byte ucSequenceNum { get; set; }
        public byte ucCRC { get; set; }
        public byte ucVersion { get; set; }
        public byte ucFlags { get; set; }
        public ushort usLocationURLPort { get; set; }
        public ushort usHTTPServerPort { get; set; }
        public byte ucUserFlag { get; set; }
        public IPAddress ulStaticIP { get; set; }
        public IPAddress ulGatewayIP { get; set; }
        public IPAddress ulSubnetMask { get; set; }
        public string ucModName { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        public byte ucNetSendTime { get; set; }
        public ushort uiId { get; set; }
        public byte ucIdType { get; set; }
        public byte[] ucUserMAC { get; set; }
        public byte[] ucReserved { get; set; }
        public uint ulBaudRate { get; set; }
        public byte ucDataSize { get; set; }
        public byte ucParity { get; set; }
        public byte ucStopBits { get; set; }
        public byte ucFlowControl { get; set; }
        public uint ulTelnetTimeout { get; set; }
        public ushort usTelnetLocalPort { get; set; }
        public ushort usTelnetRemotePort { get; set; }
        public string uiTelnetURL { get; set; }
        public IPAddress ulTelnetIPAddr { get; set; }
        public byte ucFlags1 { get; set; }
        public byte ucWorkMode { get; set; }
        public uint uiPackLen { get; set; }
        public byte ucPackTime { get; set; }
        public byte ucTimeCount { get; set; }
        public byte TCPServerType { get; set; }
        public uint ucReserved1 { get; set; }
    }
}
