/*
 * Returns the MSD writer's settings for one project and injection, with each element cast to int
 * and wrapped in a BufferContainer. It returns null when the active engine is absent or
 * disconnected, or when the session has no writer.
 */
using System.Linq;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel.Instrument.Aggregator.Nc;
using Microsoft.AspNetCore.Mvc;

namespace Rennodex.Panel3.Controllers;

[Route("msd-settings")]
[ApiController]
public class MSD_SettingsController : ControllerBase
{
	[HttpGet]
	public BufferContainer GetSettings([FromQuery]A4S_MSDQueryArgs queryArgs)  
	{
		var aggregator = AggregatorManager.Instance.ActiveAggregator;
		var engine = aggregator?.Engine;
		if ( engine == null || !engine.IsConnected ) return null;

		var session = aggregator.Engine.SessionProcessor.GetEngine( queryArgs.projId, queryArgs.injId );
		
		if ( session?.MsdWriter == null ) return null;

		return new() {
			buf = session.MsdWriter.GetMsdSettings().Select( b => ( int )b ).ToArray()
		};
	}
}
