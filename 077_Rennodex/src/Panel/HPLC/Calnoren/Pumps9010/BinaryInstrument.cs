/*
 * Reuses the QuaternaryInstrument behaviour unchanged and only reports a different plugin
 * identifier to the host.
 */
namespace Rennodex.Panel.HPLC.Calnoren.Pumps9010
{
    public class BinaryInstrument : QuaternaryInstrument
    {
        #region Properties
        public override string PluginId => "Rennodex.Panel.HPLC.Calnoren.CALNORENPump_Binary";
        #endregion
    }
}
