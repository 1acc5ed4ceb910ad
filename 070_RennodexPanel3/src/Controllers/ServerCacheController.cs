/*
 * Exposes the ServerCache singleton over HTTP. POST servercache/update stores the posted
 * ServerInfo under its pnl_url and returns true. GET servercache/cached returns the values of the
 * cache entries as an array.
 */
using Rennodex.Panel3.Communication;
using Microsoft.AspNetCore.Mvc;
using System.Linq;

namespace Rennodex.Panel3.Controllers
{
    [Route("servercache")]
    [ApiController]
    public class ServerCacheController : ControllerBase
    {
        [HttpPost("update")]
        public bool Update([FromBody] ServerInfo serverInfo)
        {
            ServerCache.Instance.AddServer(serverInfo.pnl_url, serverInfo);
            return true;
        }

        [HttpGet("cached")]
        public ServerInfo[] GetCached()
        {
            var servers = ServerCache.Instance.Cache.Items.Select(i => i.Value);
            return servers.ToArray();
        }
    }

}
