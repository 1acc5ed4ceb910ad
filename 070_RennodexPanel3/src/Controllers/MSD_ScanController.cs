/*
 * Returns the mass-spectrometer scans for one project and injection. It parses JSON query
 * arguments, reaches the session through the active aggregator's engine and asks its writer for
 * scans at the requested times. It returns an empty array when the engine is absent or
 * disconnected, or when no scans come back.
 */
using System;
using System.Collections.Concurrent;
using Analytic4.MSD.Converter;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel.Instrument.Aggregator.Nc;
using Rennodex.Panel3.Communication;
using Microsoft.AspNetCore.Mvc;

namespace Rennodex.Panel3.Controllers;

[Route("msd-scans")]
[ApiController]
public class MSD_ScanController : ControllerBase
{
	[HttpGet]
	public A4MidScan[] GetScan([FromQuery] string obj)  
	{
		A4S_MSDQueryArgs queryArgs = Serializer.JsonDeserializeFromString<A4S_MSDQueryArgs>( obj );

		var aggregator = AggregatorManager.Instance.ActiveAggregator;
		var engine = aggregator?.Engine;
		if ( engine == null || !engine.IsConnected ) { return Array.Empty<A4MidScan>(); }

		var session = aggregator.Engine.SessionProcessor.GetEngine( queryArgs.projId, queryArgs.injId );
		var result = session?.MsdWriter?.GetScan( queryArgs.times );
		if ( result == null ) return Array.Empty<A4MidScan>();
		
		// A single scan with a NaN or infinite start or end mass empties the whole response, not
		// just that scan.
		foreach ( var scan in result )
			if ( double.IsNaN( scan.scan.startMass ) || double.IsInfinity( scan.scan.startMass ) || double.IsNaN( scan.scan.endMass ) || double.IsInfinity( scan.scan.endMass ) )
				return Array.Empty<A4MidScan>();

		return result;

	}
}
