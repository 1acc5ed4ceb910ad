using System.Security.Cryptography;

namespace Rennodex.Panel.Common
{
    /// <summary>
    /// The instrument families known to the panel.
    /// </summary>
    public enum InstrumentNamespace
    {
        PM3, PM2, WELNOVEL, MSDv1, MSDv2, AUX, HPLC, SUPPORTIVE, HOST, Root,

        // Other names the plugins use for the same families.
        Context = MSDv1,
        MSD = MSDv2,
        Hplc = HPLC,
        Calnoren = HPLC,
        HPLCDetector = HPLC,
        ASLoader = AUX,
        Passive = SUPPORTIVE,
        Terminal = SUPPORTIVE
    }
}
