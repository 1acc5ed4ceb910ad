/*
 * Returns an EmergencyInfo on request.
 */
namespace Rennodex.Panel.Common
{
    public interface IEmergencyInfoSupport
    {
        EmergencyInfo GetEmergencyInfo();
    }
}
