/*
 * Three sensor values; Unknown is 0, so a default SensorState reads as Unknown.
 */
using Rennodex.Periphery.Connection;

namespace Rennodex.Periphery.ASService
{
    public enum SensorState: int
    {
        Unknown = 0,
        Open,
        Close
    }
}
