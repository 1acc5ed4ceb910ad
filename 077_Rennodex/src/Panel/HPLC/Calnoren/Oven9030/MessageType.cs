/*
 * Oven 9030 message categories: state, external in, external out and error, 0x01–0x04.
 */
namespace Rennodex.Panel.HPLC.Calnoren.Oven9030 {
    public enum MessageType {
        State = 0x01,
        ExternalIn = 0x02,
        ExternalOut = 0x03,
        Error = 0x04
    }
}
