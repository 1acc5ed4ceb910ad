/*
 * Handles GET service/getSerialPortNames, returning SerialPort.GetPortNames as a 200 response. The
 * names come from the machine running this server, not from the requesting client.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.PowerTools;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel.MSD;
using Rennodex.Panel3.Helpers;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Mvc;
using System.IO.Ports;
using System.Net.NetworkInformation;

namespace Rennodex.Panel3.Controllers
{
    [Route("service")]
    [ApiController]
    public class ServiceController : ControllerBase
    {
        [HttpGet("getSerialPortNames")]
        public IActionResult GetSerialPortNames()
        {
            return Ok(SerialPort.GetPortNames());
        }
    }
}
