/*
 * Instrument kinds numbered 0 to 10 in declaration order, with GC as 0 and the default, and later
 * names as aliases.
 */
namespace Rennodex.Panel.Common
{
    /// <summary>
    /// These values are not bit flags. OR-ing GCDetector (2) with MSD (1) gives 3, which is GCOven.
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
        ASLoader,
        Passive,
        System,

        // Other names the plugins use for the same kinds.
        Gc = GC,
        Intellectable = GC,
        GasAnalyzer = GCDetector,
        InstrumentAnalytical = MSD,
        Chromatograph = HPLCDetector,
        ChromatographicDetector = HPLCDetector,
        Detector = HPLCDetector,
        UV = HPLCDetector,
        UV_VIS_Spectrophotometer = HPLCDetector,
        HPLC = HPLCDetector,
        Chromatography = HPLCPump,
        DosimeticPump = HPLCPump,
        Pump = HPLCPump,
        HplcOven = HPLCOven,
        Thermostat = HPLCOven,
        Loader = ASLoader
    }
}
