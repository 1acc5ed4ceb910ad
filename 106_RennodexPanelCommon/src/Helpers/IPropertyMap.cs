/*
 * Pair of calls, ToMember and ToOwner, one for each direction.
 */
namespace Rennodex.Panel.Common.Helpers
{
    public interface IPropertyMap
    {
        void ToMember();
        void ToOwner();
    }
}
