/*
 * Data shapes for a player or emulator: its state with string times, speed, loop and segments, its
 * endpoint and clients, and counters of bytes and portions sent. Frames carry a sequence number,
 * time, length and text. An activity record holds a start time and integer buckets, each
 * BucketSeconds wide.
 */
namespace Rennodex.Panel3.Model;

public class PlayerStateProxy
{
    public string? State { get; set; }
    public string? Position { get; set; }
    public string? Start { get; set; }
    public string? End { get; set; }
    public double Speed { get; set; }
    public bool Loop { get; set; }
    /// <summary>
    /// Segments and Clients start empty rather than null.
    /// </summary>
    public List<PlayerSegmentProxy> Segments { get; set; } = [];
    public string? Type { get; set; }
    public string? Address { get; set; }
    public string? Profile { get; set; }
    public int Port { get; set; }
    public List<EmulatorClientProxy> Clients { get; set; } = [];
    public long SentBytes { get; set; }
    public long SentPortions { get; set; }
}

public class PlayerSegmentProxy
{
    public string? Start { get; set; }
    public string? End { get; set; }
}

public class PlayerFrameProxy
{
    public long Seq { get; set; }
    public string? Time { get; set; }
    public int Length { get; set; }
    public string? Text { get; set; }
}

public class PlayerActivityProxy
{
    public string? Start { get; set; }
    public double BucketSeconds { get; set; }
    public int[]? Buckets { get; set; }
}
