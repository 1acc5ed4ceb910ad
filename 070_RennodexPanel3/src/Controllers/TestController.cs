/*
 * Holds two test endpoints under the api route. GET api writes a single 10-byte zero buffer as
 * application/octet-stream through the response pipe writer; the loop runs once and sleeps for a
 * millisecond. GET api/tryDecode passes the token query value to Encryptor.DecryptToken and
 * returns 200 with an empty body, discarding the decrypted content.
 */
using Rennodex.Panel.Common.Helpers;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Text.Json;
using System.Threading.Tasks;

namespace Rennodex.Panel3.Controllers
{
    [ApiController]
    [Microsoft.AspNetCore.Mvc.Route("api")]

    public class TestController : Controller
    {
        [HttpGet]
        public async Task GetInfo()
        {
            IHttpBodyControlFeature syncIOFeature = this.HttpContext.Features.Get<IHttpBodyControlFeature>();
            if (syncIOFeature != null)
            {
                // Allows synchronous operations on the response body for this request, such as
                // those the StreamWriter may perform when it is disposed.
                syncIOFeature.AllowSynchronousIO = true;
            }

            Response.StatusCode = 200;
            Response.ContentType = "application/octet-stream";

            var buf = new byte[10];
            using (var sw = new System.IO.StreamWriter(Response.Body))
            {
                for (var i = 0; i < 1; i++)
                {
                    await Response.BodyWriter.WriteAsync(buf);
                    System.Threading.Thread.Sleep(1);
                }
            }
        }

        [HttpGet("tryDecode")]
        public IActionResult TryDecode([FromQuery] string token)
        {
            var content = Encryptor.DecryptToken(token);

            return Ok();
        }
    }
}
