/*
 * Reports whether the active aggregator's session processor has an engine for a given project and
 * injection id.
 */
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel.Instrument.Aggregator.Nc;
using Microsoft.AspNetCore.Mvc;

namespace Rennodex.Panel3.Controllers;

[Route("in-record")]
[ApiController]
public class InRecordController : ControllerBase
{
    [HttpGet]
    public InRecord GetInRecord([FromQuery] A4S_MSDQueryArgs queryArgs)
    {
        var aggregator = AggregatorManager.Instance.ActiveAggregator;

        var engine = aggregator?.Engine;
        // With no active aggregator, no engine or a disconnected engine, the answer is an InRecord
        // whose result keeps its default false.
        if (engine is not { IsConnected: true })
            return new InRecord();

        return new InRecord
        {
            result = aggregator.Engine.SessionProcessor.GetEngine(queryArgs.projId, queryArgs.injId) != null,
        };
    }
}
public class InRecord
{
    public bool result { get; set; }
}
