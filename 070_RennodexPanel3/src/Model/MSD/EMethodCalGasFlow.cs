/*
 * Calibration gas flow setting for a method: none, low or high.
 */
namespace Rennodex.Panel3.Model.MSD
{
    public enum EMethodCalGasFlow
    {
        None,
        Low,
        High,
    }
}
