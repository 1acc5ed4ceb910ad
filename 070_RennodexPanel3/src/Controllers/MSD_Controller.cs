/*
 * Exposes GET endpoints under the MSD route that hand their query arguments straight to
 * ServiceChannel and return whatever it gives back. The controller holds no state and makes no
 * checks of its own; the scan endpoint passes its raw string on unparsed.
 */
using System.Collections.Concurrent;
using Analytic4.MSD.Converter;
using Rennodex.Panel3.Communication;
using Microsoft.AspNetCore.Mvc;

namespace Rennodex.Panel3.Controllers;

[Route("MSD")]
[ApiController]
public class MSD_Controller : ControllerBase
{
	[HttpGet( "InRecord" )]
	public InRecord GetInRecord([FromQuery]Rennodex.Panel.Instrument.Aggregator.Nc.A4S_MSDQueryArgs queryArgs)
	{
		return ServiceChannel.GetInRecord( queryArgs );
	}
	
	[HttpGet( "Scan" )]
	public A4MidScan[] GetScan([FromQuery]string obj)
	{
		return ServiceChannel.GetScan( obj );
	}
	
	[HttpGet( "Settings" )]
	public BufferContainer GetSettings([FromQuery]Rennodex.Panel.Instrument.Aggregator.Nc.A4S_MSDQueryArgs queryArgs)
	{
		return ServiceChannel.GetMsdSettings(queryArgs );
	}
}
