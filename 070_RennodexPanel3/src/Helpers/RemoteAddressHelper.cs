using Microsoft.AspNetCore.Http;

namespace Rennodex.Panel3.Helpers
{
    /// <summary>
    /// Address of the client of a request: the one the front proxy passes in x-real-ip, else the
    /// address of the connection.
    /// </summary>
    public static class RemoteAddressHelper
    {
        public static string GetRemoteAddress(HttpContext context)
        {
            return context.Request.Headers["x-real-ip"].FirstOrDefault() ?? context.Connection.RemoteIpAddress?.ToString();
        }
    }
}
