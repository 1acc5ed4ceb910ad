/*
 * Finds Moxa devices and changes the IP address of one of them, matched by MAC address.
 */
using System.Linq;
using Rennodex.MoxaUtils;
using Rennodex.Panel3.Communication;
using Rennodex.Panel3.Helpers;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Rennodex.Panel3.Controllers;

[Route("MoxaUtils")]
[ApiController]
public class FindMoxaController : ControllerBase
{
    [HttpGet("Find")]
    public Moxa[] Find()
    {
        var remoteAddress = RemoteAddressHelper.GetRemoteAddress(HttpContext);
        // Asks ServiceChannel first using the caller's remote address; only when that returns null
        // does it fall back to a fresh local scan.
        return ServiceChannel.FindMoxa(remoteAddress) ?? MoxaHelper.Instance.Refresh().Moxas;
    }

    [HttpPost("SetIp")]
    public bool SetIpAddress([FromBody] Moxa moxa)
    {
        var targetMoxa = MoxaHelper.Instance.Refresh().Moxas.FirstOrDefault(m => m.MacAddress == moxa.MacAddress);
        // The target is looked up in a fresh scan by MAC, and false is returned if none matches;
        // IPAddress.Parse throws on a malformed IpAddress.
        return targetMoxa != null && MoxaHelper.Instance.SetSettings(targetMoxa, System.Net.IPAddress.Parse(moxa.IpAddress));
    }
}
