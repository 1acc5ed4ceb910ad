/*
 * Answers GET requests on the controller route with HTTP 200 and a fixed greeting text, and has no
 * other action.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Primitives;

namespace Rennodex.ModBusServer
{
    [Route("[controller]")]
    [ApiController]
    public class ModBusController : ControllerBase
    {
        [HttpGet]
        public IActionResult ModBus()
        {
            return Ok("Hello Ivan!");
        }
    }
}
