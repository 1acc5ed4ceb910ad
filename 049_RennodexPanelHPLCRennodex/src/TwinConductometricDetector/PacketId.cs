namespace Rennodex.Panel.HPLC.Rennodex.TwinConductometricDetector
{
    /// <summary>
    /// Packet ids of the twin detector: the packets the panel sends with their id (cell 1; the
    /// cell 2 packets share the id and differ by NumCell) and the state packet it receives. Same
    /// codes as the single-cell detector's packets.
    /// </summary>
    public enum TxPacketId
    {
        Init = 0,
        Inform = 1,
        ConfCell1 = 2,
        ModeCell1 = 3,
    }

    public enum RxPacketId
    {
        StateCell1 = 4,
    }
}
