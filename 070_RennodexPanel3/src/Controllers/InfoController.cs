/*
 * Returns a JSON summary of this host, covering program name, assembly version and build date,
 * panel URL, running emulators, diagnostic size, local IPv4 addresses, operating system,
 * stand-alone flag and port. GetInfo gathers all of it in one pass, with GetOS and GetBuildDate as
 * helpers.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel3.Helpers;
using Microsoft.AspNetCore.Mvc;

namespace Rennodex.Panel3.Controllers;

[Route("info")]
[ApiController]
public class InfoController : ControllerBase
{
    private const string Program = "P4";
    
    [HttpGet]
    public IActionResult GetInfo()
    {
        // Version and build date are read from the assembly that contains AboutController.
        Assembly currentAssembly = Assembly.GetAssembly(typeof(AboutController));
        // Without a BuildDateAttribute this is default(DateTime), which the date format below
        // prints as 0001.01.01.0000.
        DateTime buildDate = GetBuildDate(currentAssembly);
        // local_ip takes every unicast address on every interface and keeps only IPv4 addresses
        // that are not the loopback address 127.0.0.1.
        var result = new Info
        {
            program = Program,
            version = currentAssembly?.GetName()?.Version?.ToString(),
            date = $"{buildDate:yyyy.MM.dd.HHmm}",
            pnl_url = new[] { CommandLine.pnl_url },
            emulators = EmulatorLauncher.GetEmulators(),
             info = new[]
            {
              new InfoItem { name = Program },
              new InfoItem { name = "diagnostic", size = DiagnosticReaderEx.GetDiagnosticSize() },
            },
            local_ip = NetworkInterface.GetAllNetworkInterfaces().SelectMany(a => a.GetIPProperties().UnicastAddresses)
                .Where(addr => addr.Address.AddressFamily == AddressFamily.InterNetwork &&
                               !Equals(addr.Address, IPAddress.Loopback))
                .Select(a => a.Address.ToString()).ToArray(),
            operating_system = GetOS(),
            is_stand_alone = CommandLine.StandAlone,
            port = CommandLine.Port
        };
        return Ok(result);
    }

    /// <summary>
    /// Checks Linux, Windows, FreeBSD and OSX in that order; an unrecognised platform returns the
    /// runtime's free-form OSDescription instead.
    /// </summary>
    private string GetOS()
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            return OSPlatform.Linux.ToString();
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            return OSPlatform.Windows.ToString();
        if (RuntimeInformation.IsOSPlatform(OSPlatform.FreeBSD))
            return OSPlatform.FreeBSD.ToString();
        return RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? OSPlatform.OSX.ToString() : RuntimeInformation.OSDescription;
    }
    
    private static DateTime GetBuildDate(Assembly assembly)
    {
        var attribute = assembly.GetCustomAttribute<BuildDateAttribute>();
        // A missing attribute gives the default DateTime rather than an error.
        return attribute?.DateTime ?? default;
    }
    
}

/// <summary>
/// Response shape for GetInfo; property names are lowercase, matching the snake_case keys of the
/// response.
/// </summary>
class Info
{ 
    public string program { get; set; }
    public string version { get; set; }
    public string date { get; set; }
    public InfoItem[] info { get; set; }
    public string[] pnl_url { get; set; }
    public EmulatorProcessMetaData[] emulators { get; set; }
    public string[] local_ip { get; set; }
    public string operating_system { get; set; }
    public bool is_stand_alone { get; set; }
    public int port { get; set; }
}

/// <summary>
/// The program entry sets only name, so its size stays 0; the diagnostic entry carries the
/// diagnostic data size.
/// </summary>
class InfoItem
{
    public string name { get; set; }
    public long size { get; set; }
}
