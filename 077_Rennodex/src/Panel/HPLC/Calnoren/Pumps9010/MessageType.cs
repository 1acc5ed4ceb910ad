/*
 * Pump 9010 message categories: State 1, ExternalIn 2, ExternalOut 3, Error 4.
 */
namespace Rennodex.Panel.HPLC.Calnoren.Pumps9010 {
    public enum MessageType {
        State = 1,
        ExternalIn = 2,
        ExternalOut = 3,
        Error = 4
    }
}
