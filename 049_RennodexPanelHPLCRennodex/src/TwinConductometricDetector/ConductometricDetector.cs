/*
 * Error codes of a twin conductometric detector, and a packet contract whose Updated event passes
 * the packet itself.
 */
using Rennodex.Panel.HPLC.Rennodex.Helpers;
using System;

namespace Rennodex.Panel.HPLC.Rennodex.TwinConductometricDetector
{
    public enum ErrorCode
    {
        None = 0,
        InitializationError = 1,
        HighTemperature = 2,
        SignalTooHigh = 3,
    }
    public interface IUpdatablePacket : IPacket
    {
        event Action<IUpdatablePacket> Updated;
    }
}
