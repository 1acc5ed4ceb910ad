using Rennodex.ModBus.Master;
using Rennodex.Panel.Common.Communication;

namespace Rennodex.Tests.Power;

/// <summary>
/// ModBus RTU slave on the other end of the line: answers read requests (02, 03, 04) from its inputs
/// and registers, handing the reply back in two pieces as a serial port does.
/// </summary>
internal class RtuSlave : Client
{
    public byte Address { get; set; } = 1;
    public bool[] Inputs { get; } = new bool[96];
    public ushort[] Registers { get; } = new ushort[128];
    public List<byte[]> Requests { get; } = new();
    /// <summary>Changes the reply before it is sent (e.g. to spoil its CRC).</summary>
    public Action<byte[]> Spoil { get; set; }

    public override bool IsConnected => true;

    protected override bool Connect() => true;

    public override void Write(ArraySegment<byte> data)
    {
        var request = data.ToArray();
        Requests.Add(request);
        if (request[0] != Address || !Crc.CheckCrc(request))
        {
            return;
        }

        var start = (request[2] << 8) | request[3];
        var count = (request[4] << 8) | request[5];
        var reply = new List<byte> { request[0], request[1] };
        if (request[1] == 2)
        {
            var bytes = new byte[(count + 7) / 8];
            for (var i = 0; i < count; i++)
            {
                if (Inputs[start + i])
                {
                    bytes[i / 8] |= (byte)(1 << (i % 8));
                }
            }

            reply.Add((byte)bytes.Length);
            reply.AddRange(bytes);
        }
        else
        {
            reply.Add((byte)(count * 2));
            for (var i = 0; i < count; i++)
            {
                reply.Add((byte)(Registers[start + i] >> 8));
                reply.Add((byte)Registers[start + i]);
            }
        }

        var crc = Crc.CalcCrc(reply);
        reply.Add((byte)crc);
        reply.Add((byte)(crc >> 8));
        var frame = reply.ToArray();
        Spoil?.Invoke(frame);
        RaiseDataReceived(new ArraySegment<byte>(frame, 0, 3));
        RaiseDataReceived(new ArraySegment<byte>(frame, 3, frame.Length - 3));
    }
}
