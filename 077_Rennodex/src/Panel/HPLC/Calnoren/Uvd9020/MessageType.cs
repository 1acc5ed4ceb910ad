/*
 * UVD 9020 message categories, from State at 1 through Error at 6.
 */
namespace Rennodex.Panel.HPLC.Calnoren.Uvd9020 {
    public enum MessageType {
        State = 1,
        D2Lamp = 2,
        WLamp = 3,
        ExternalInput = 4,
        ExternalOutput = 5,
        Error = 6
    }
}
