namespace Rennodex.Panel.PassiveDevices.PyrolyticEvaporator
{
    /// <summary>
    /// Commands of CommandPacket, one byte on the wire.
    /// </summary>
    public enum Command : byte
    {
        StartAnalysis = 1,
        StopAnalysis = 2,
    }
}
