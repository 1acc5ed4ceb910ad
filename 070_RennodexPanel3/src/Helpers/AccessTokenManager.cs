/*
 * Holds a static token map and a method that reads a request header and the caller's remote
 * address, returning early when that header is missing or empty.
 */
using System.Collections.Concurrent;
using Microsoft.AspNetCore.Http;

namespace Rennodex.Panel3.Helpers
{
    public static class AccessTokenManager
    {
        static ConcurrentDictionary<string,string> _tokens=new();
        public static void SetToken(HttpContext context)
        {
            
            // The header name is used exactly as spelled here, so it only matches headers sent
            // with this spelling.
            string token = context.Request.Headers["Autorization"];
            if (string.IsNullOrEmpty(token))
            {
                return;
            }
            var address = RemoteAddressHelper.GetRemoteAddress(context);

        }

    }
}
