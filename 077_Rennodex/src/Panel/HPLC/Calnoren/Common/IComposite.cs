/*
 * Marks a binary-serializable part that also exposes a string Id.
 */
using Rennodex.Panel.HPLC.Calnoren.Helpers;

namespace Rennodex.Panel.HPLC.Calnoren.Common {
    public interface IComposite : IBinarySerializable {
        string Id { get; }
    }
}
