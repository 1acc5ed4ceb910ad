using Analytic4.Client.Auth;
using Analytic4.DBClient;
using Microsoft.AspNetCore.Http;

namespace Rennodex.Panel3.Helpers
{
    /// <summary>
    /// The user a request comes from, as the auth server describes it in the X-User header (its
    /// answer to a token check, which the front proxy passes on); null without the header.
    /// </summary>
    public static class XUserHelper
    {
        public static A4User GetXUser(this HttpContext context)
        {
            var user = context.Request.Headers["X-User"].FirstOrDefault();
            return string.IsNullOrEmpty(user) ? null : JavaSerializer.DeserializeFromString<A4User>(user);
        }
    }
}
