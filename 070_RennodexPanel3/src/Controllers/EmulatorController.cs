/*
 * Exposes HTTP GET endpoints under Emulator that start emulator processes and log players by port,
 * list preset names and log intervals, and close an emulator by port, delegating each request to
 * EmulatorLauncher, PresetsManager or LogPlayer.
 */
using System;
using System.IO;
using System.Linq;
using Rennodex.Converter.Logger;
using Rennodex.GCEmulator.VirtualChromatograph;
using Rennodex.GCEmulator.VirtualChromatograph.Helpers;
using Rennodex.Panel3.Helpers;
using Microsoft.AspNetCore.Mvc;

namespace Rennodex.Panel3.Controllers;

[Route("Emulator")]
[ApiController]
public class EmulatorController : ControllerBase
{
    [HttpGet("Run")]
    public string Run([FromQuery] string config, int port)
    {
        // The launcher's result is returned as its string form rather than as a structured object.
        return EmulatorLauncher.Launch(config, port).ToString();
    }
    [HttpGet("Presets")]
    public string[] GetPresets()
    {
        return PresetsManager.GetPresets().Select(Path.GetFileNameWithoutExtension).ToArray();
    }

    [HttpGet("RunPlayer")]
    public EmulatorRunResult RunPlayer([FromQuery] string type, string ip,
        DateTime start, double speed, int port,
        string ranges = null)
    {
        // The raw ranges query string, which may be null, is parsed by LogPlayer before launch.
        return EmulatorLauncher.RunPlayer(type, ip, start, speed, port,
            LogPlayer.ParseRanges(ranges));
    }

    [HttpGet("PlayerIntervals")]
    public LogInterval[] GetPlayerIntervals([FromQuery] string type = null, string ip = null)
    {
        return LogPlayer.GetIntervals(type, ip);
    }

    [HttpGet("Close")]
    public bool Close(int port)
    {
        EventsLogger.Info(this, $"Закрываю эмулятор с портом {port} по команде Close.");
        // Logs the request before closing; the returned bool is EmulatorLauncher.Close's result
        // for that port.
        return EmulatorLauncher.Close(port);
    }
}
