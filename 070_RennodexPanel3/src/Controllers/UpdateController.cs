/*
 * Serves update packages for the operating system named in the os query value. The manifest action
 * returns UpdateDistributives' manifest, and getdistributive streams the package file. An unknown
 * os gives 400 with the name echoed back, and a missing or zero-length file gives 404.
 * UpdateManifest is the shape of the manifest data.
 */
using System.IO;
using Rennodex.Panel3.Helpers;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Rennodex.Panel3.Controllers
{
	public class UpdateManifest
	{
		public string os { get; set; }
		public bool available { get; set; }
		public string version { get; set; }
		public long size { get; set; }
		public string sha256 { get; set; }
	}

	[Route("update")]
    [ApiController]
    public class UpdateController : ControllerBase
    {
		[HttpGet]
		[Route("manifest")]
		public IActionResult GetManifest([FromQuery] string os)
		{
			if (!UpdateDistributives.IsKnownOs(os))
			{
				return BadRequest($"Unknown os: {os}");
			}

			return Ok(UpdateDistributives.GetManifest(os));
		}

		[HttpGet]
		[Route("getdistributive")]
	    public IActionResult GetDistributive([FromQuery] string os)
	    {
			if (!UpdateDistributives.IsKnownOs(os))
			{
				return BadRequest($"Unknown os: {os}");
			}

			var fullName = UpdateDistributives.GetPath(os);
			var finfo = new FileInfo(fullName);
			if (!finfo.Exists || finfo.Length == 0)
			{
				return NotFound();
			}

			// Sharing allows other readers, and deletion or replacement of the file while a
			// download is running. The FileStreamResult disposes the stream once the response is
			// sent.
			var stream = new FileStream(fullName, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete);
			// Range processing lets clients request byte ranges, so a download can be resumed or
			// fetched in parts.
			return File(stream, "application/octet-stream", UpdateDistributives.GetFileName(os), enableRangeProcessing: true);
	    }
	}
}
