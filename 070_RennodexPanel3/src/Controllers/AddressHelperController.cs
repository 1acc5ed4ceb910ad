/*
 * Reads and changes network settings through helper calls: the eth0 address and gateway, and the
 * target host and port kept by DeviceProxy. The three setters carry the Auth attribute with
 * modify_method_instr, and the getters do not.
 */
using Rennodex.Panel3.Helpers;
using Microsoft.AspNetCore.Mvc;
using Rennodex.Panel.ParamExtensions.RaspberryPiPlugin.Helpers;

namespace Rennodex.Panel3.Controllers;

[Route("[controller]")]
[ApiController]
public class AddressHelperController : ControllerBase
{
    [HttpGet]
    [Route("GetAddress")]
    public IActionResult GetAddress()
    {
        var address = NewIpAddressHelper.GetLinuxIPAddress("eth0");
        return Ok(address);
    }

    [HttpGet]
    [Route("GetGcAddress")]
    public IActionResult GetGcAddress()
    {
        var targetText = DeviceProxy.TargetText;
        
        return Ok(targetText);
    }

    [Auth("modify_method_instr")]
    [HttpPost("SetGcAddress")]
    public async Task<IActionResult> SetGcAddress([FromBody] string address)
    {
        var current = DeviceProxy.GetInfo().Settings;
        var target = (address ?? "").Trim();

        var sep = target.LastIndexOf(':');
        if (sep > 0)
        {
            // A non-numeric port returns 400 before any setting is changed or applied.
            if (!int.TryParse(target.Substring(sep + 1), out var port))
                return BadRequest("targetPort"); 

            current.TargetPort = port;
            target = target.Substring(0, sep); 
        }

        current.TargetHost = target;
        current.Enabled = true;

        // Apply receives the whole current settings object with the new host, port and Enabled
        // set, and its error text becomes the 400 body.
        var r = await DeviceProxy.Apply(current);

        return !r.Ok ? BadRequest(r.Error) : Ok(true);
    }
    
    [Route("GetGateway")]
    [HttpGet]
    public IActionResult GetGateway()
    {
        var gateway = NewIpAddressHelper.GetLinuxGateway("eth0");
        return Ok(gateway);
    }
    
    [Auth("modify_method_instr")]
    [HttpPost("SetAddress")]
    public IActionResult SetAddress([FromBody] string address)
    {
        var gateway = NewIpAddressHelper.SetLinuxStaticIP("Wired connection 1", address, 0);
        return Ok(gateway);
    }

    [Auth("modify_method_instr")]
    [HttpPost]
    [Route("SetGateway")]
    public IActionResult SetGateway([FromBody] string getaway)
    {
        var gateway = NewIpAddressHelper.SetLinuxGateway("Wired connection 1", getaway);
        return Ok(gateway);
    }
}
