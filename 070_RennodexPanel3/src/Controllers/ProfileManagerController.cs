/*
 * Gives a web client the profile list, the profiles currently running, a way to connect to one,
 * and a way to install a built-in test profile. All profile lookups read
 * AggregatorProfileManager.Profiles. Running profiles come from launched processes in stand-alone
 * mode and from tunnel clients otherwise. Connect leaves the work to ProfileManagerChannel and
 * only turns its error code into an HTTP status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel3.Communication;
using Rennodex.Panel3.Helpers;
using Rennodex.Panel3.Model;
using Rennodex.Panel3.Properties;
using Microsoft.AspNetCore.Mvc;

namespace Rennodex.Panel3.Controllers
{
	[ApiController]
	[Route("profileManager")]
	public class ProfileManagerController : ControllerBase
	{
		[HttpGet( "profiles" )] 
		public IActionResult GetProfiles()
		{
			var result = new List<ProfileProxy>();
			
			// Only local profiles are listed, grouped by user id and ordered by that key, while
			// each group keeps the collection's order.
			foreach (var p in AggregatorProfileManager.Profiles.ToArray()
				         .Where( p => !p.IsRemote )
				         .GroupBy( p => p.UserId )
				         .OrderBy( g => g.Key )
				         .SelectMany( g => g.ToArray() ))
			{
				result.Add( p.ToProfileProxy() );
			}

			return Ok( result.ToArray() );
		}
		
		[HttpGet( "activeProfiles" )]
		public IActionResult GetActiveProfiles()
		{
			// In stand-alone mode each process reports its own port; otherwise each tunnel
			// client's port is looked up by its profile id.
			if (CommandLine.StandAlone)
			{
				return Ok( ProfileLauncher.GetActiveProcesses().Select( p =>
				{
					var profile = AggregatorProfileManager.Profiles[ p.ProfileId ];

					return new {
						profile = profile,
						port    = p.Port,
						userId  = p.UserId
					};
				} ) );
			}

			return Ok(
				TunnelChannel.GetClients().Select( c =>
				{
					var profile = AggregatorProfileManager.Profiles[ c.ProfileId ];
					var port    = ServiceChannel.GetTunnelPort( c.ProfileId );

					return new {
						profile = profile,
						port    = port,
						userId  = c.UserId
					};
				} ).ToArray()
			);
		}
		
		[HttpGet( "connect" )]
		public IActionResult Connect( [FromQuery] string profileId, [FromQuery] string token = null )
		{
			var res = ProfileManagerChannel.Connect( profileId, token, HttpContext );

			// Unauthorized and InvalidToken both give 401, and any error not listed here gives
			// 503.
			switch (res.Error)
			{
				case ConnectionError.None            : return Ok(res.Url);
				case ConnectionError.ProfileNotFound : return NotFound(res.Error.ToString());
                case ConnectionError.Unauthorized    :
                case ConnectionError.InvalidToken    : return Unauthorized(res.Error.ToString());
                case ConnectionError.AlreadyInUse    : return Conflict(res.Error.ToString());
                default                              : return StatusCode(503, res.Error.ToString());
            }
		}

		[HttpGet( "addPQTestProfile" )]
		public IActionResult AddPQTestProfile()
		{
			try
			{
				// The test profile comes from an embedded resource with the same id every time, so
				// a repeated call replaces the stored copy instead of adding a duplicate.
				var profile = Serializer.DeserializeFromByteArray<AggregatorProfile>(Resources.Pq_test_profile);

				var exist = AggregatorProfileManager.Profiles.FirstOrDefault(p => p.Id == profile.Id);

				if (exist != null)
				{
					AggregatorProfileManager.Profiles.Replace(exist, profile);
				}
				else
				{
					AggregatorProfileManager.Profiles.Add(profile);
				}

				return Ok();
			}
			catch (Exception e)
			{
				EventsLogger.Error(this, e, "{AF6C1138-B86C-4E15-B5E7-6876585500B7}");
				// Any failure returns 503 with the exception as the response body.
				return StatusCode(503, e);
			}
		}
	}
}
