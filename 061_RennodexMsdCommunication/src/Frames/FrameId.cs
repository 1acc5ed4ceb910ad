using System;
using System.IO;

namespace Rennodex.Msd.Communication.Frames
{
    /// <summary>
    /// First byte of every frame payload. Identify (2), the periodic diagnostic block (3), the turbo pump
    /// pass-through (5), scan data (6) and direct input (16) are fixed; the others are numbered in order.
    /// A command is answered by a frame of its id (queries) or by Ack / Nack followed by its id.
    /// </summary>
    public enum FrameId : byte
    {
        Ack = 0,
        Nack = 1,
        Identify = 2,
        Diagnostic = 3,
        Alarms = 4,
        Proxy = 5,
        ElectData = 6,
        Start = 7,
        Stop = 8,
        Method = 9,
        Configuration = 10,
        SendConfiguration = 11,
        SaveConfiguration = 12,
        Counters = 13,
        ResetCounters = 14,
        Dac = 15,
        DirectInput = 16,
        Digital = 17,
        Valves = 18,
        VacuumHardware = 19,
        VacuumVersion = 20,
        VacuumLoader = 21,
        FlashRead = 22,
        FlashWrite = 23,
        ClearAlarms = 24,
        Alerts = 25,
        ClearAlerts = 26,
        ChangeIp = 27,
        ChangeSerialId = 28,
        MainRom = 29,
        VacuumRom = 30,
        ExitRom = 31,
        Initialize = 32,
        Shutdown = 33,
        VacuumInterlock = 34,
        PumpQuery = 35,
        ProxyWrite = 36,
    }

    /// <summary>
    /// A frame's payload after its id byte.
    /// </summary>
    public interface IFrameBody
    {
        void Read(BinaryReader reader);
        void Write(BinaryWriter writer);
    }

    /// <summary>
    /// What the frames of one connection are read against: the detector's identify.
    /// </summary>
    public class FrameContext
    {
        public IdentifyReadable Identify { get; set; } = new IdentifyReadable();
    }

    public static class FrameBodyExtension
    {
        public static byte[] ToBytes(this IFrameBody body, FrameId id)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write((byte)id);
                body?.Write(writer);
                writer.Flush();
                return stream.ToArray();
            }
        }

        public static T FromBytes<T>(ArraySegment<byte> payload) where T : IFrameBody, new()
        {
            var body = new T();
            using (var reader = new BinaryReader(new MemoryStream(payload.Array, payload.Offset, payload.Count)))
            {
                body.Read(reader);
            }
            return body;
        }
    }
}
