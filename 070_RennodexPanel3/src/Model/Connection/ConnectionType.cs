/*
 * Whether a connection is given by port number or by URL.
 */
namespace Rennodex.Panel3.Model.Connection
{
    public enum ConnectionType
    {
        Port,
        Url,
    }
}
