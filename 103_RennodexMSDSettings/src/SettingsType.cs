/*
 * Numbers settings kinds 0 to 4: Common, then EI and CI, each as plus and minus.
 */
namespace Rennodex.MSD.Settings {
    public enum SettingsType {
        Common = 0,
        EIPlus = 1,
        EIMinus = 2,
        CIPlus = 3,
        CIMinus = 4
    }
}
