/*
 * Implements a request-reply master over a Client. Each public operation checks the connection,
 * builds a binary frame with ConstructData and calls GetResponse. GetResponse holds _sync for the
 * whole exchange, passes the frame through BuildPacket, sends it in Request and waits up to
 * ResponseTimeOut for the reply. Incoming bytes arrive in DataReceived and are assembled by a
 * ModBusFrameProcessor; a completed frame is copied into _recBuffer and signalled through
 * _responseEvent. The reply then passes through ParseResponse for its checksum and is wrapped in a
 * packet and checked for device id, function code and data length before any result is handed out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Rennodex.Panel.Common.Communication;

namespace Rennodex.ModBus.Master
{
    public class BytesReceivedPacket : ReceivedPacket
    {
        /// <summary>
        /// Data is left null for frames shorter than four bytes, which makes HasDataLength false.
        /// </summary>
        public BytesReceivedPacket(byte[] source) : base(source)
        {
            if (source.Length < 4) return;

            // Take stops at the end of the frame, so a frame shorter than its byte count yields
            // fewer bytes than ByteCount.
            Data = source.Skip(3).Take(ByteCount).ToArray();
        }

        public bool HasDataLength(int expected)
        {
            // Both the declared count and the bytes actually present must equal the expected
            // count; for example, a reply declaring 2 bytes but cut short after one fails.
            return Data != null && ByteCount == expected && Data.Length == expected;
        }

        public byte[] Data { get; private set; }
    }

    public class RegistersReceivedPacket : ReceivedPacket
    {
        public RegistersReceivedPacket(byte[] source)
            : base(source)
        {
            if (source.Length < 4) return;

            var data = new List<ushort>();

            // Each register is two bytes of the ByteCount data bytes after the header, high byte
            // first; a short frame yields only the registers it holds.
            for (int i = 3; i + 1 < Math.Min(source.Length, 3 + ByteCount); i += 2)
            {
                // Two bytes 0x01 0x2C combine to the register value 0x012C = 300.
                data.Add((ushort)(source[i] << 8 | source[i + 1]));
            }

            Data = data.ToArray();
        }

        public ushort[] Data { get; private set; }
    }

    /// <summary>
    /// Outcome of one master operation; only Ok means any out value holds data.
    /// </summary>
    public enum ModBusFuncResult
    {
        Ok,
        ErrorNotConnected,
        ErrorNotExpectedResponse,
        ErrorIncorrectCheckSum,
        ErrorResoponseIsTimedOut,
        ErrorResponse
    }

    public class ModBusMaster : IDisposable
    {
        /// <summary>
        /// Milliseconds Request waits for a complete frame.
        /// </summary>
        private const int ResponseTimeOut = 2000;

        /// <summary>
        /// _sync serialises whole transactions, so only one request is outstanding at a time.
        /// </summary>
        private readonly object _sync = new object();
        /// <summary>
        /// _syncReceive guards the frame processor and _recSegment between the client's receive
        /// callback and the requesting thread.
        /// </summary>
        private readonly object _syncReceive = new object();

        private readonly Client _client;
        private readonly byte[] _recBuffer = new byte[1024];
        private readonly ModBusFrameProcessor _frameProcessor = new ModBusFrameProcessor();
        private readonly ManualResetEvent _responseEvent = new ManualResetEvent(false);
        private ArraySegment<byte> _recSegment;

        /// <summary>
        /// Written into the first byte of every request and compared with the first byte of read
        /// replies.
        /// </summary>
        public byte TargetDeviceId { get; set; }

        public ModBusMaster(Client client, byte targetDeviceId)
        {
            _client = client;
            TargetDeviceId = targetDeviceId;

            _client.DataReceived2 += DataReceived;
            _client.Connected += ClientConnected;

            _frameProcessor.PacketReaded = PacketReaded;
        }

        private void PacketReaded(ArraySegment<byte> data)
        {
            // The processor's buffer is reset and reused for the next exchange, so the frame is
            // copied out before the waiting thread is woken; the segment always starts at offset
            // 0.
            Array.Copy(data.Array, _recBuffer, data.Count);
            _recSegment = new ArraySegment<byte>(_recBuffer, 0, data.Count);
            _responseEvent.Set();
        }

        private void ClientConnected(object sender, EventArgs e)
        {
            // Drops any partial frame left from an earlier connection.
            _frameProcessor.Reset();
        }

        private void DataReceived(Client client, ArraySegment<byte> data)
        {
            lock (_syncReceive)
            {
                _frameProcessor.Read(data);
            }
        }

        /// <summary>
        /// Returns the raw reply frame, or an empty array when no complete frame arrived within
        /// ResponseTimeOut.
        /// </summary>
        protected byte[] Request(byte[] packet)
        {
            // The event is cleared before the processor is reset and the request is written;
            // clearing it after the write could lose a reply that completes quickly.
            _responseEvent.Reset();
            lock (_syncReceive)
            {
                _frameProcessor.Reset();
                _recSegment = new ArraySegment<byte>();
            }

            _client.Write(new ArraySegment<byte>(packet, 0, packet.Length));

            if (!_responseEvent.WaitOne(ResponseTimeOut))
            {
                // No real frame can be empty, because the processor needs at least five bytes, so
                // an empty array unambiguously means a timeout.
                return new byte[0];
            }

            lock (_syncReceive)
            {
                // Copied into a new array so the caller does not share _recBuffer with later
                // exchanges.
                return _recBuffer.Take(_recSegment.Count).ToArray();
            }
        }

        private byte[] GetResponse(byte[] requestData, out ModBusFuncResult funcResult)
        {
            lock (_sync)
            {
                funcResult = ModBusFuncResult.Ok;

                var packet = BuildPacket(requestData);

                var data = Request(packet);

                if (data.Length == 0)
                {
                    funcResult = ModBusFuncResult.ErrorResoponseIsTimedOut;
                    return data.ToArray();
                }

                bool isCheckSummCorrect;

                // A checksum failure is reported through funcResult, but the frame is still
                // returned; callers stop on any result other than Ok.
                var response = ParseResponse(data.ToArray(), out isCheckSummCorrect);

                if (!isCheckSummCorrect)
                {
                    funcResult = ModBusFuncResult.ErrorIncorrectCheckSum;
                }

                return response;
            }
        }

        /// <summary>
        /// Overridable hooks; by default the frame is sent unchanged and the reply is only checked
        /// with Crc.CheckCrc.
        /// </summary>
        public virtual byte[] BuildPacket(byte[] data)
        {
            return data;
        }

        protected virtual byte[] ParseResponse(byte[] data, out bool isCheckSummCorrect)
        {
            isCheckSummCorrect = Crc.CheckCrc(data);
            return data;
        }

        public void Dispose()
        {
            // Detaches only the receive handler, then closes the client.
            _client.DataReceived2 -= DataReceived;
            _client.Close();
        }

        /// <summary>
        /// Builds the eight-byte request used for reads and single writes: id, function, 16-bit
        /// address, 16-bit count, then the CRC. The value bytes are reversed from BitConverter
        /// order, so on a little-endian host address 0x0102 is sent as 01 02, while the CRC stays
        /// in BitConverter order.
        /// </summary>
        protected static byte[] ConstructData(byte deviceId, byte funcId, ushort address, ushort count)
        {
            var res = new List<byte>
            {
                deviceId,
                funcId
            };
            res.AddRange(Enumerable.Reverse(BitConverter.GetBytes(address)));
            res.AddRange(Enumerable.Reverse(BitConverter.GetBytes(count)));
            return res.Concat(BitConverter.GetBytes(Crc.CalcCrc(res))).ToArray();
        }

        protected static byte[] ConstructData(byte deviceId, byte funcId, ushort address, ushort noOfRegistars, byte[] data)
        {
            // The byte count and payload go before the CRC, which covers the whole frame.
            var res = new List<byte>(ConstructData(deviceId, funcId, address, noOfRegistars));
            // Drops the two CRC bytes of the base frame; the byte count is data.Length cut to its
            // low byte.
            res.RemoveRange(res.Count - 2, 2);
            res.Add((byte)data.Length);

            res.AddRange(data);

            return res.Concat(BitConverter.GetBytes(Crc.CalcCrc(res))).ToArray();
        }

        public ModBusFuncResult ReadCoils(ushort startingAdress, ushort noOfPoints, out byte[] coils)
        {
            coils = null;

            if (!_client.IsConnected)
            {
                return ModBusFuncResult.ErrorNotConnected;
            }

            var sentData = ConstructData(TargetDeviceId, (byte)ModBusFuncs.FuncReadCoils, startingAdress, noOfPoints);

            ModBusFuncResult result;
            var data = GetResponse(sentData, out result);

            if (result != ModBusFuncResult.Ok)
            {
                return result;
            }

            var packet = new BytesReceivedPacket(data);

            if (packet.DeviceId != TargetDeviceId ||
                packet.FuncId != (int) ModBusFuncs.FuncReadCoils)
            {
                return ModBusFuncResult.ErrorNotExpectedResponse;
            }

            // Coils pack eight to a byte, so the reply must carry exactly ceil(n/8) bytes.
            if (!packet.HasDataLength(BitsByteCount(noOfPoints)))
            {
                return ModBusFuncResult.ErrorNotExpectedResponse;
            }

            coils = packet.Data;

            return ModBusFuncResult.Ok;
        }
        
        public ModBusFuncResult ReadInputStatus(ushort startingAdress, ushort noOfPoints, out bool[] inputs)
        {
            inputs = null;

            if (!_client.IsConnected)
            {
                return ModBusFuncResult.ErrorNotConnected;
            }

            var sentData = ConstructData(TargetDeviceId, (byte)ModBusFuncs.FuncReadInputStatus, startingAdress, noOfPoints);

            ModBusFuncResult result;
            var data = GetResponse(sentData, out result);

            if (result != ModBusFuncResult.Ok)
            {
                return result;
            }

            var packet = new BytesReceivedPacket(data);

            if (packet.DeviceId != TargetDeviceId ||
                packet.FuncId != (int)ModBusFuncs.FuncReadInputStatus)
            {
                return ModBusFuncResult.ErrorNotExpectedResponse;
            }

            if (!packet.HasDataLength(BitsByteCount(noOfPoints)))
            {
                return ModBusFuncResult.ErrorNotExpectedResponse;
            }

            // The result has eight entries per byte, so 10 inputs give 16 values; BitArray puts
            // the lowest bit of the first byte at index 0, and the trailing entries are padding.
            inputs = ByteArrayToBitArray(packet.Data);

            return ModBusFuncResult.Ok;
        }

        private static int BitsByteCount(ushort noOfPoints)
        {
            // Rounds up: 10 points give (10 + 7) / 8 = 2 bytes.
            return (noOfPoints + 7)/8;
        }

        public static bool[] ByteArrayToBitArray(byte[] byteArray)
        {
            var bitArray = new BitArray(byteArray);

            bool[] bitValue = new bool[bitArray.Length];

            for (int idx = 0; idx < bitArray.Length; idx++)
            {
                bitValue[idx] = bitArray[idx];
            }

            return bitValue;
        }

        public ModBusFuncResult ReadHoldingRegisters(ushort startingAdress, ushort noOfPoints, out byte[] registers)
        {
            registers = null;

            if (!_client.IsConnected)
            {
                return ModBusFuncResult.ErrorNotConnected;
            }

            var sentData = ConstructData(TargetDeviceId, (byte)ModBusFuncs.FuncReadHoldingRegisters, startingAdress, noOfPoints);

            ModBusFuncResult result;
            var data = GetResponse(sentData, out result);

            if (result != ModBusFuncResult.Ok)
            {
                return result;
            }

            var packet = new BytesReceivedPacket(data);

            // Tested before the id check; the exception code in the third byte is returned as the
            // only element of registers. Exception frames are five bytes long, so data[2] is
            // present.
            if (packet.FuncId >= 0x81)
            {
                registers = new[] {data[2]};
                return ModBusFuncResult.ErrorResponse;
            }

            if (packet.DeviceId != TargetDeviceId ||
                packet.FuncId != (int) ModBusFuncs.FuncReadHoldingRegisters)
            {
                return ModBusFuncResult.ErrorNotExpectedResponse;
            }

            // Two bytes per register, so 3 registers need a byte count of 6; the bytes are
            // returned raw, high byte first.
            if (!packet.HasDataLength(noOfPoints * 2))
            {
                return ModBusFuncResult.ErrorNotExpectedResponse;
            }

            registers = packet.Data;

            return ModBusFuncResult.Ok;
        }

        public ModBusFuncResult ReadInputRegisters(ushort startingAdress, ushort noOfPoints, out byte[] registers)
        {
            registers = null;

            if (!_client.IsConnected)
            {
                return ModBusFuncResult.ErrorNotConnected;
            }

            var sentData = ConstructData(TargetDeviceId, (byte)ModBusFuncs.FuncReadInputRegisters, startingAdress, noOfPoints);

            ModBusFuncResult result;
            var data = GetResponse(sentData, out result);

            if (result != ModBusFuncResult.Ok)
            {
                return result;
            }

            var packet = new BytesReceivedPacket(data);

            // With no exception branch here, an exception reply fails the function-code check and
            // returns ErrorNotExpectedResponse.
            if (packet.DeviceId != TargetDeviceId ||
                packet.FuncId != (int) ModBusFuncs.FuncReadInputRegisters)
            {
                return ModBusFuncResult.ErrorNotExpectedResponse;
            }

            if (!packet.HasDataLength(noOfPoints * 2))
            {
                return ModBusFuncResult.ErrorNotExpectedResponse;
            }

            registers = packet.Data;

            return ModBusFuncResult.Ok;
        }

        public ModBusFuncResult WriteSingleRegister(ushort adress, ushort data)
        {
            if (!_client.IsConnected)
            {
                return ModBusFuncResult.ErrorNotConnected;
            }

            // The value is sent in the count field of the eight-byte frame.
            var sentData = ConstructData(TargetDeviceId, (byte)ModBusFuncs.FuncWriteSingleRegister, adress, data);

            ModBusFuncResult result;
            var rec = GetResponse(sentData, out result);

            if(result != ModBusFuncResult.Ok)
            {
                return result;
            }

            // Success requires the reply to echo the request byte for byte, CRC included.
            if(!sentData.SequenceEqual(rec))
            {
                return ModBusFuncResult.ErrorNotExpectedResponse;
            }

            return ModBusFuncResult.Ok;
        }

        public ModBusFuncResult WriteMultipleRegister(ushort adress, ushort noOfPoints, byte[] data)
        {
            if (!_client.IsConnected)
            {
                return ModBusFuncResult.ErrorNotConnected;
            }

            var sentData = ConstructData(TargetDeviceId, (byte)ModBusFuncs.FuncWriteMultipleRegister, adress, noOfPoints, data);

            ModBusFuncResult result;
            var rec = GetResponse(sentData, out result);

            if (result != ModBusFuncResult.Ok)
            {
                return result;
            }

            // The reply repeats only id, function, address and quantity, so just the first six
            // bytes are compared; the reply's CRC differs from the request's.
            if (!sentData.Take(6).SequenceEqual(rec.Take(6)))
            {
                return ModBusFuncResult.ErrorNotExpectedResponse;
            }

            return ModBusFuncResult.Ok;
        }
    }
}
