/*
 * Contract for writing and reading an object's state against a given IP address.
 */
using System.Net;

namespace Rennodex.AnalogTransmitter;

public interface IWebSerializable
{
    void Serialize(IPAddress ip);

    void Deserialize(IPAddress ip);
}
