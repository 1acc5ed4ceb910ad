/*
 * Serves chromatogram data under the route built from the controller name, Signals. The analyses
 * action first requires an active aggregator in AggregatorManager and returns 400 when there is
 * none. The channels and samples actions skip that check and pass their query values straight to
 * the reader.
 */
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel.Instrument.Aggregator.Analysing;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace Rennodex.Panel3.Controllers.SpaceCDS
{
    [Route("[controller]")]
    [ApiController]
    public class Signals : ControllerBase
    {
        /// <summary>
        /// Static, so one reader instance is shared by every request to this controller.
        /// </summary>
        private static readonly ChromatogramReader Reader = new ChromatogramReader();

        [HttpGet("analyses")]
        public IActionResult GetAnalyses()
        {
            var analyner = AggregatorManager.Instance.ActiveAggregator;
            if (analyner == null)
            {
                return BadRequest();
            }

            var analyses = Reader.GetAnalyses();
            return Ok(analyses);
        }

        [HttpGet("channels")]
        public IActionResult GetChannels([FromQuery] string chromatogramId)
        {
            var channels = Reader.GetChannels(chromatogramId);
            return Ok(channels);
        }

        /// <summary>
        /// Under ApiController, channelId and offset are simple types and are bound from the query
        /// string like chromatogramId; a missing offset binds as 0.
        /// </summary>
        [HttpGet("samples")]
        public IActionResult GetChannelSamplesY([FromQuery] string chromatogramId, string channelId, int offset)
        {
            var data = Reader.ReadChannelDataY(chromatogramId, channelId, offset);
            return Ok(data);
        }
    }
}
