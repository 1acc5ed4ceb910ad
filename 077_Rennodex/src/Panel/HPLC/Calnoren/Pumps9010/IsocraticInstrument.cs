/*
 * Reuses the quaternary instrument as is, reporting only its own plugin id.
 */
namespace Rennodex.Panel.HPLC.Calnoren.Pumps9010
{
    public class IsocraticInstrument : QuaternaryInstrument
    {
        public override string PluginId => "Rennodex.Panel.HPLC.Calnoren.CALNORENPump_Isocratic";
    }
}
