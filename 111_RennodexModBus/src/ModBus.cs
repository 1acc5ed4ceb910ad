/*
 * Acts as a ModBus TCP slave: the constructor hooks the server's receive and disconnect events and
 * then opens it, each client's bytes collect in their own buffer until a whole frame is there, and
 * Process answers each frame. Process picks the event for the function code and lets Read,
 * WriteSingle or WriteMultiple check the request and raise that event. It then wraps their reply,
 * or the exception code, in a header copied from the request. Buffers are keyed by client and
 * dropped when that client disconnects.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Rennodex.Converter.Logger;
using Rennodex.ModBus.Helpers;

namespace Rennodex.ModBus;

/// <summary>
/// ModBus TCP slave over a <see cref="Server"/>: opens the server, cuts the received bytes into
/// MBAP frames, raises the event of each function with its unit id, address, quantity and data,
/// and answers the master with the data the handler filled in, or with the exception code it set.
/// A function nobody handles is answered with Illegalfunction.
/// </summary>
public class ModBus
{
    private const int HeaderLength = 7;
    private readonly Server _server;
    /// <summary>
    /// Holds a client's bytes that no whole frame has used yet; each list is also the lock that
    /// keeps one client's callbacks from cutting frames at the same time.
    /// </summary>
    private readonly ConcurrentDictionary<ClientStream, List<byte>> _buffers = new();

    public ModBus(Server server)
    {
        _server = server;
        _server.DataReceivedEx += OnDataReceived;
        _server.OnClientDisconnected += (_, client) =>
        {
            if (client != null)
                _buffers.TryRemove(client, out var _);
        };
        _server.Open();
    }

    public event ModBusReadWriteEventHandler OnReadCoils;
    public event ModBusReadWriteEventHandler OnReadInputStatus;
    public event ModBusReadWriteEventHandler OnReadHoldingRegisters;
    public event ModBusReadWriteEventHandler OnReadInputRegisters;
    public event ModBusWriteSingleEventHandler OnWriteSingleCoil;
    public event ModBusWriteSingleEventHandler OnWriteSingleRegister;
    public event ModBusReadWriteEventHandler OnWriteMultipleCoils;
    public event ModBusReadWriteEventHandler OnWriteMultipleRegisters;

    private void OnDataReceived(Server server, ArraySegment<byte> data, ClientStream client)
    {
        var buffer = _buffers.GetOrAdd(client, _ => new List<byte>());
        lock (buffer)
        {
            buffer.AddRange(data);
            // MBAP: transaction (2), protocol (2), length (2) = unit id + PDU.
            while (buffer.Count >= HeaderLength)
            {
                // The length field counts the unit id and the PDU, so a frame is 6 + length bytes:
                // the header 00 01 00 00 00 06 gives a 12-byte frame. A length under 2 leaves no
                // function code, and a protocol id other than 0 is not ModBus, so in both cases
                // the whole buffer is dropped.
                var length = (buffer[4] << 8) | buffer[5];
                if (length < 2 || buffer[2] != 0 || buffer[3] != 0)
                {
                    buffer.Clear();
                    return;
                }

                // Part of the frame is still to come; the bytes stay in the buffer for the next
                // call.
                if (buffer.Count < 6 + length)
                    return;

                var frame = buffer.GetRange(0, 6 + length).ToArray();
                buffer.RemoveRange(0, 6 + length);
                try
                {
                    // An error while handling or writing one frame is logged, and the loop goes on
                    // with the next frame.
                    var answer = Process(frame);
                    client.Stream.Write(answer, 0, answer.Length);
                }
                catch (Exception ex)
                {
                    EventsLogger.Error(this, ex, "{3F1C2A4E-7B5D-4E8A-9C61-0D2E8F4B7A13}");
                }
            }
        }
    }

    private byte[] Process(byte[] frame)
    {
        var function = frame[7];
        var pdu = new ArraySegment<byte>(frame, 8, frame.Length - 8);
        var e = new ModBusReadWriteEventArgs { DeviceId = frame[6] };
        // Address and quantity stay 0 when the PDU is shorter than four bytes.
        if (pdu.Count >= 4)
        {
            e.Address = ReadUInt16(pdu, 0);
            e.Quantity = ReadUInt16(pdu, 2);
        }

        byte[] answer;
        switch (function)
        {
            case 0x01:
                // Coils go eight to a byte, rounded up: 10 coils need (10 + 7) / 8 = 2 bytes.
                answer = Read(OnReadCoils, e, (e.Quantity + 7) / 8);
                break;
            case 0x02:
                answer = Read(OnReadInputStatus, e, (e.Quantity + 7) / 8);
                break;
            case 0x03:
                answer = Read(OnReadHoldingRegisters, e, e.Quantity * 2);
                break;
            case 0x04:
                answer = Read(OnReadInputRegisters, e, e.Quantity * 2);
                break;
            case 0x05:
                answer = WriteSingle(OnWriteSingleCoil, e, pdu);
                break;
            case 0x06:
                answer = WriteSingle(OnWriteSingleRegister, e, pdu);
                break;
            case 0x0F:
                answer = WriteMultiple(OnWriteMultipleCoils, e, pdu);
                break;
            case 0x10:
                answer = WriteMultiple(OnWriteMultipleRegisters, e, pdu);
                break;
            default:
                e.ModBusException = (byte)ModBusException.Illegalfunction;
                answer = null;
                break;
        }

        // An exception reply is the function code with its high bit set, followed by the code,
        // e.g. 0x83 for function 3. A code set by a WriteSingle handler also takes effect here.
        if (e.ModBusException != 0)
            answer = new[] { (byte)(function | 0x80), e.ModBusException };
        else
            answer = Concat(new[] { function }, answer);

        // The answer keeps the transaction, protocol and unit id of the request.
        var result = new byte[HeaderLength + answer.Length];
        Array.Copy(frame, 0, result, 0, 4);
        // The length covers the unit id plus the answer: reading two holding registers gives the
        // answer 03 04 and four data bytes, so the length is 7 and the reply is 13 bytes.
        result[4] = (byte)((answer.Length + 1) >> 8);
        result[5] = (byte)(answer.Length + 1);
        result[6] = frame[6];
        Array.Copy(answer, 0, result, HeaderLength, answer.Length);
        return result;
    }

    private byte[] Read(ModBusReadWriteEventHandler handler, ModBusReadWriteEventArgs e, int byteCount)
    {
        if (!Raise(handler, e))
            return null;
        // Data shorter than the count asked for, or a count over 250 bytes, is answered with
        // DeviceFailure; bytes past byteCount are not sent.
        if (e.DataBytes == null || e.DataBytes.Length < byteCount || byteCount > 250)
        {
            e.ModBusException = (byte)ModBusException.DeviceFailure;
            return null;
        }

        var result = new byte[byteCount + 1];
        result[0] = (byte)byteCount;
        Array.Copy(e.DataBytes, 0, result, 1, byteCount);
        return result;
    }

    private byte[] WriteSingle(ModBusWriteSingleEventHandler handler, ModBusReadWriteEventArgs e, IList<byte> pdu)
    {
        if (pdu.Count < 4)
        {
            e.ModBusException = (byte)ModBusException.IllegalDataValue;
            return null;
        }

        // The value stands where the quantity of the other functions is.
        e.Quantity = 1;
        e.DataBytes = new[] { pdu[2], pdu[3] };
        if (handler == null)
        {
            e.ModBusException = (byte)ModBusException.Illegalfunction;
            return null;
        }

        handler(this, e);
        // The reply echoes the address and the value, which are the first four PDU bytes.
        return pdu.Take(4).ToArray();
    }

    private byte[] WriteMultiple(ModBusReadWriteEventHandler handler, ModBusReadWriteEventArgs e, IList<byte> pdu)
    {
        // pdu[4] is the byte count of the data that follows the address, the quantity and the
        // count itself; the request must hold that many bytes.
        if (pdu.Count < 5 || pdu.Count < 5 + pdu[4])
        {
            e.ModBusException = (byte)ModBusException.IllegalDataValue;
            return null;
        }

        e.DataBytes = pdu.Skip(5).Take(pdu[4]).ToArray();
        if (!Raise(handler, e))
            return null;
        // The reply echoes the address and the quantity.
        return pdu.Take(4).ToArray();
    }

    private bool Raise(ModBusReadWriteEventHandler handler, ModBusReadWriteEventArgs e)
    {
        if (handler == null)
        {
            e.ModBusException = (byte)ModBusException.Illegalfunction;
            return false;
        }

        handler(this, e);
        // Returns true only when the handler left no exception code.
        return e.ModBusException == 0;
    }

    private static ushort ReadUInt16(IList<byte> data, int offset)
    {
        return (ushort)((data[offset] << 8) | data[offset + 1]);
    }

    private static byte[] Concat(byte[] first, byte[] second)
    {
        var result = new byte[first.Length + (second?.Length ?? 0)];
        first.CopyTo(result, 0);
        second?.CopyTo(result, first.Length);
        return result;
    }
}
