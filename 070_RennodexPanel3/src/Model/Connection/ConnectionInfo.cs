/*
 * A port number and an optional URL describing one connection.
 */
namespace Rennodex.Panel3.Model.Connection;

public class ConnectionInfo
{
    public int Port { get; set; }
    public string? Url { get; set; }
}
