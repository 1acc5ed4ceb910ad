/*
 * Contract for objects that write themselves into a StreamWrapper.
 */
using System.Xml.Serialization;

namespace Rennodex.AnalogTransmitter;

public interface IBinarySerializable
{
    void Serialize(StreamWrapper stream);
}
