/*
 * Flag set of instrument types, one bit each from Gc (bit 0) to Ascetic (bit 9), with DEVICE as
 * the empty value 0 and the remaining names as aliases.
 */
using System;
using System.ComponentModel;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.Common
{
    [Flags]
    [TypeConverter(typeof(ResourceEnumConverter))]
    public enum DeviceType
    {
        Gc = 1 << 0,
        Lc = 1 << 1,
        Msd = 1 << 2,
        Vc = 1 << 3,
        Cld = 1 << 4,
        ASLoader = 1 << 5,
        Terminal = 1 << 6,
        HydrogenGenerator = 1 << 7,
        VACUUM_PUMP = 1 << 8,
        Ascetic = 1 << 9,
        /// <summary>
        /// No type: an instrument whose plugin is unknown.
        /// </summary>
        DEVICE = 0,

        // Other names the plugins use for the same types.
        GCChromatograph = Gc,
        Chromatographic = Gc,
        Analyzer = Gc,
        MelsaNia = Gc,
        InstrumentPm = Gc,
        Hplc = Lc,
        Hardware = Lc,
        Generator = Lc,
        Instrument = Lc,
        /// <summary>
        /// Device equals Lc (2), not DEVICE (0), because enum names are case-sensitive.
        /// </summary>
        Device = Lc,
        CALNOREN = Lc,
        HardwareSystemProfile = Lc,
        SingleInstrument = Lc,
        CompleteInstrument = Lc,
        MSD = Msd,
        Jupiter = Msd,
        Mass = Msd,
        FFAnalog = Cld,
        /// <summary>
        /// All is 1|2|4|8 = 15, so Cld, ASLoader and the higher bits fall outside it.
        /// </summary>
        All = Gc | Lc | Msd | Vc
    }
}
