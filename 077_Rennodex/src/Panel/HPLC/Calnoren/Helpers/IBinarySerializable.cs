/*
 * Contract for types that serialize themselves through a Wrapper.
 */
namespace Rennodex.Panel.HPLC.Calnoren.Helpers {
    public interface IBinarySerializable {
        void Serialize(Wrapper wrapper);
    }
}
