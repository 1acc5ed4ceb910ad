/*
 * Objects that write themselves through a Wrapper.
 */
using Rennodex.Panel.Common;

namespace Rennodex.Panel.Common.ParamsModelPresenter
{
    public interface IBinarySerializable
    {
        void Serialize(Wrapper wrapper);
    }
}
