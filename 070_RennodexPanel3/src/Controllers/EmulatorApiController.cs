/*
 * Serves HTTP GET endpoints under EmulatorApi that read and change the state of a running
 * chromatograph emulator, such as parameter values, faults, series runs, speed, send delay and
 * port state. Each action first checks that an emulator is active and answers 404 if not.
 * Otherwise it wraps the injected SignalR hub context in an EmulatorFrontChannel and returns that
 * channel's result. No state is kept in the controller between requests.
 */
using System.Collections.Generic;
using Rennodex.Panel3.Communication;
using Rennodex.Panel3.Model;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;

namespace Rennodex.Panel3.Controllers;

[Route("EmulatorApi")]
[ApiController]
public class EmulatorApiController : ControllerBase
{
    /// <summary>
    /// SignalR hub context supplied by dependency injection; it is the only thing each Hub instance
    /// is built from.
    /// </summary>
    private readonly IHubContext<EmulatorFrontChannel> _hubContext;

    public EmulatorApiController(IHubContext<EmulatorFrontChannel> hubContext)
    {
        _hubContext = hubContext;
    }

    /// <summary>
    /// True only while PanelActivator.Chromatograph is set; every action checks this first and
    /// returns NotFound when it is false.
    /// </summary>
    private static bool IsEmulator => PanelActivator.Chromatograph != null;

    /// <summary>
    /// Builds a new channel over the same hub context on each access, so two uses in one action
    /// create two channel objects.
    /// </summary>
    private EmulatorFrontChannel Hub => new(_hubContext);

    [HttpGet("State")]
    public ActionResult<EmulatorStateProxy> GetState()
    {
        if (!IsEmulator) return NotFound();
        return Hub.GetState();
    }

    [HttpGet("Status")]
    public ActionResult<EmulatorStatusProxy> GetStatus()
    {
        if (!IsEmulator) return NotFound();
        return Hub.GetState().Status;
    }

    [HttpGet("Set")]
    public ActionResult<EmulatorParamProxy> SetValue([FromQuery] string device, int number,
        string param, string field, string value)
    {
        if (!IsEmulator) return NotFound();
        // A missing field defaults to "Assigned", so device=X&number=1&param=P&value=5 sets the
        // Assigned field; a null result from the channel becomes 404.
        var result = Hub.SetValue(device, number, param, field ?? "Assigned", value);
        return result != null ? result : NotFound();
    }

    [HttpGet("Wrong")]
    public ActionResult<EmulatorParamProxy> SetWrong([FromQuery] string device, int number,
        string param, bool wrong = true)
    {
        if (!IsEmulator) return NotFound();
        var result = Hub.SetWrong(device, number, param, wrong);
        return result != null ? result : NotFound();
    }

    [HttpGet("Sendable")]
    public ActionResult<EmulatorParamProxy> SetSendable([FromQuery] string device, int number,
        string param, bool sendable = true)
    {
        if (!IsEmulator) return NotFound();
        var result = Hub.SetSendable(device, number, param, sendable);
        return result != null ? result : NotFound();
    }

    [HttpGet("StartAnalysis")]
    public ActionResult<bool> StartAnalysis()
    {
        if (!IsEmulator) return NotFound();
        return Hub.StartAnalysis();
    }

    [HttpGet("StopAnalysis")]
    public ActionResult<bool> StopAnalysis()
    {
        if (!IsEmulator) return NotFound();
        return Hub.StopAnalysis();
    }

    [HttpGet("Port")]
    public ActionResult<EmulatorStatusProxy> SetPort([FromQuery] bool open = true)
    {
        if (!IsEmulator) return NotFound();
        // open=true (also the default) calls Start, and open=false calls Stop; both return the
        // emulator status.
        return open ? Hub.Start() : Hub.Stop();
    }

    [HttpGet("Series")]
    public ActionResult<EmulatorStatusProxy> SetSeries([FromQuery] int count, int pause = 0)
    {
        if (!IsEmulator) return NotFound();
        // Any positive count starts a series, for example count=3&pause=10 calls StartSeries(3,
        // 10); count 0, negative or omitted stops the series instead.
        return count > 0 ? Hub.StartSeries(count, pause) : Hub.StopSeries();
    }

    [HttpGet("Speed")]
    public ActionResult<EmulatorStatusProxy> SetSpeed([FromQuery] double value = 1.0)
    {
        if (!IsEmulator) return NotFound();
        return Hub.SetSpeed(value);
    }

    [HttpGet("Faults")]
    public ActionResult<List<EmulatorFaultProxy>> GetFaults()
    {
        if (!IsEmulator) return NotFound();
        return Hub.GetFaults();
    }

    [HttpGet("Fault")]
    public ActionResult<List<EmulatorFaultProxy>> SetFault(
        [FromQuery] string kind,
        string device = null, int number = 0,
        bool on = true,
        string trigger = "Now", double value = 0d, int duration = 0)
    {
        if (!IsEmulator) return NotFound();
        // With on=false the fault is cleared by kind, device and number only, and trigger, value
        // and duration are ignored.
        if (!on)
            return Hub.ClearFault(kind, device, number);
        return Hub.SetFault(kind, device, number, trigger, value, duration);
    }

    [HttpGet("Delay")]
    public ActionResult<EmulatorStatusProxy> SetDelay([FromQuery] int ms = 0)
    {
        if (!IsEmulator) return NotFound();
        return Hub.SetSendDelay(ms);
    }

    [HttpGet("Disconnect")]
    public ActionResult<bool> Disconnect([FromQuery] string client)
    {
        if (!IsEmulator) return NotFound();
        return Hub.DisconnectClient(client);
    }

    [HttpGet("Reset")]
    public ActionResult<EmulatorStatusProxy> Reset()
    {
        if (!IsEmulator) return NotFound();
        // Resets to the preset and returns only the Status part of the resulting state.
        return Hub.ResetToPreset().Status;
    }

    [HttpGet("Journal")]
    public ActionResult<List<EmulatorJournalEntryProxy>> GetJournal()
    {
        if (!IsEmulator) return NotFound();
        return Hub.GetJournal();
    }
}
