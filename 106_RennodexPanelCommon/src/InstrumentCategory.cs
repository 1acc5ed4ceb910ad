namespace Rennodex.Panel.Common
{
    /// <summary>
    /// Instrument kind.
    /// </summary>
    public enum InstrumentCategory
    {
        GC,
        MSD,
        GCDetector,
        GCOven,
        HPLCDetector,
        HPLCPump,
        HPLCOven,
        Sensor,
        ASLoader
    }
}
