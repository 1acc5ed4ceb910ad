/*
 * Binary-serializable packet contract with an Updated event that carries an IUpdatablePacket
 * argument.
 */
using System;

namespace Rennodex.VirtualChromatograph.Rennodex.TwinConductometricDetector
{
    internal interface IUpdatablePacket : Helpers.IPacket, Helpers.IBinarySerializable
    {
        event Action<IUpdatablePacket> Updated;
    }
}
