/*
 * Serves small endpoints at the root path: a server status summary, the panel session id, the
 * favicon, and a pair of endpoints that set and list test cookies. The status summary reads shared
 * singletons (server cache, global flags, activator) on each request, so it always shows their
 * current state. Its context IP comes from a private helper that falls back from the panel URL to
 * the cached servers' URLs.
 */
using System.Reflection;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel3.Communication;
using Microsoft.AspNetCore.Mvc;

namespace Rennodex.Panel3.Controllers;

[Route("")]
[ApiController]
public class AboutController : ControllerBase
{
    [HttpGet("ServerInfo")]
    public IActionResult GetServerInfo()
    {
        // Uptime is now minus the recorded start date, formatted with the TimeSpan "G" pattern, so
        // 1 day 2 h 3 min 4 s reads as 1:02:03:04.0000000. Urls holds one pnl_url per cached
        // server.
        var response = new PublicServerInfo
                                   {
                                       Year       = DateTime.Now.Year,
                                       Urls       = ServerCache.Instance.Servers.Select(s => s.pnl_url).ToArray(),
                                       ContextIp  = GetContextIp(),
                                       SessionId  = EnvironmentVariables.PANEL_SESSION_ID,
                                       Version    = Assembly.GetAssembly(typeof(AboutController))?.GetName()?.Version?.ToString(),
                                       WorkMode   = PanelActivator.WorkMode.ToString(),
                                       WorkSince  = GlobalFlagsManager.Instance.StartDate.ToString() ?? "",
                                       UpTime     = (DateTime.Now - GlobalFlagsManager.Instance.StartDate).ToString("G"),
                                       Current    = DateTime.Now.ToString() ?? "",
                                   };

        return Ok(response);
    }

    [HttpGet("SessionId")]
    public string GetSessionId()
    {
        EventsLogger.Info(this, $"Отдаю SessionId: {EnvironmentVariables.PANEL_SESSION_ID}");

        return EnvironmentVariables.PANEL_SESSION_ID;
    }
    
    /// <summary>
    /// Prefers the local IP used to reach the panel's own URL. Only when that is null does it
    /// resolve one IP per cached server's anl_url, drop duplicates and join them, so two servers
    /// reached through the same local address give one entry and an empty cache gives an empty
    /// string. Any exception yields the text Unknown IP instead of an error response.
    /// </summary>
    private static string GetContextIp()
    {
        try
        {
            var ip = LocalIpHelper.GetLocalIpFor(PanelActivator.pnl_url);

            if (ip is not null)
                return ip;

            var ips = ServerCache.Instance.Servers.Select(s => LocalIpHelper.GetLocalIpFor(s.anl_url)).Distinct();

            ip = string.Join("; ", ips);

            return ip;
        }
        catch (Exception)
        {
            return "Unknown IP";
        }
    }

    [HttpGet("favicon.ico")]
    public IActionResult GetFavicon()
    {
        // The relative path is resolved against the process's current working directory, and a
        // missing file gives 404 instead of an exception.
        string faviconPath = Path.Combine("Resources", "Panel.ico");

        if (!System.IO.File.Exists(faviconPath))
        {
            return NotFound();
        }

        byte[] faviconBytes = System.IO.File.ReadAllBytes(faviconPath);
        return File(faviconBytes, "image/x-icon");
    }
    
    [HttpGet("set-cookie")]
    public IActionResult SetCookie()
    {
        var cookiesBefore = Request.Cookies.Select(c => new { c.Key, c.Value }).ToList();
    
        // Script can read the cookie, it is sent over plain HTTP and it expires after one minute.
        // It is marked essential so cookie consent checks do not hold it back.
        Response.Cookies.Append(
            "test-cookie",
            "test-value-" + DateTime.Now.ToString(),
            new CookieOptions
            {
                Expires = DateTime.Now.AddMinutes(1),
                HttpOnly = false,
                Secure = false,
                Path = "/",
                IsEssential = true
            }
        );
    
        return Ok("Test cookie set successfully");
    }
    
    [HttpGet("get-cookies")]
    public IActionResult GetCookies()
    {
        var cookies = Request.Cookies.Select(c => new { c.Key, c.Value }).ToList();
    
        return Ok(new { count = cookies.Count, cookies });
    }
}
