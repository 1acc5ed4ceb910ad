/*
 * Transfers aggregator profiles as XML files. GetProfile serializes a stored profile into a memory
 * stream and returns it as a download. SetProfile parses an uploaded profile, gives it a fresh id
 * and the caller's user id ("none" when there is none), adds it to the manager's collection and
 * then saves it.
 */
using System;
using System.IO;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel3.Helpers;
using Microsoft.AspNetCore.Mvc;

namespace Rennodex.Panel3.Controllers;

[Route("profileTransfer")]
public class ProfileController: Controller
{
	[HttpGet]
	[Route("GetProfile")]
	public IActionResult GetProfile(string profileId)
	{
		var p = AggregatorProfileManager.Profiles[profileId];

		if (p == null) return null;

		var memory = new MemoryStream();

		Serializer.SerializeToStream( p, memory );

		// The stream is rewound so the response starts at the first serialized byte, not at the
		// end where serialization left it.
		memory.Position = 0;
		return File(memory, "application/xml", AggregatorProfiles.ProfileToFileName("", p));
	}

	[HttpPost]
	[Route("SetProfile")]
	public IActionResult SetProfile()
	{
		var file      = Request.Form.Files[0];
		var uploading = file.OpenReadStream();
        
		using ( uploading )
        {
	        var profile = Serializer.DeserializeFromStream<AggregatorProfile>( uploading );
	        // A new id means uploading the same file twice stores two separate profiles.
	        profile.Id = Guid.NewGuid().ToString( "N" );

	        var user = HttpContext.GetXUser();
	        
	        profile.UserId = user?.userId ?? "none";

	        AggregatorProfileManager.Profiles.Add( profile );
	        
	        AggregatorProfileManager.Profiles.Save( profile, null );

	        return Ok();
        }
	}
}
