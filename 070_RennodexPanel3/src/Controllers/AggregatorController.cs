/*
 * Exposes the aggregator that AggregatorManager holds as active, read again on each request.
 * Clients can list, load and save stored instrument methods, read and write parameters as
 * ParamProxy objects, list start channels, and start and stop runs per channel. Parameters are
 * found by instrument id and index, then by device id, device number and parameter id, through one
 * private lookup shared by the read and write endpoints. A missing aggregator is handled
 * differently per endpoint: params returns an empty array, runMethod and startChannels return a
 * problem response, and start and stop report false.
 */
using Rennodex.Converter.Logger;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel.ProxyModel;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.Instrument.Aggregator.Nc;
using Rennodex.Panel3.Communication;
using Rennodex.Panel3.Helpers;
using Microsoft.AspNetCore.Mvc;
using Param = Rennodex.Panel.Common.Param;

namespace Rennodex.Panel3.Controllers
{
    [Route("aggregatorRest")]
    [ApiController]
    public class AggregatorController : ControllerBase
    {
        [HttpGet("instrumentMethods")]
        [Auth("modify_method_instr")]
        public IActionResult GetInstrumentMethods()
        {
            return Ok(InstrumentMethodStorage.GetStoredMethods(AggregatorManager.Instance.ActiveAggregator));
        }

        [HttpPost("loadMethod")]
        [Auth("modify_method_instr")]
        public IActionResult LoadMethod([FromQuery] string methodName)
        {
            return Ok(InstrumentMethodStorage.LoadMethod(AggregatorManager.Instance.ActiveAggregator, methodName, Panel.Common.ModeType.PanelEdit_Restricted));
        }

        [HttpPost("saveMethod")]
        [Auth("modify_method_instr")]
        public IActionResult SaveMethod([FromQuery] string methodName)
        {
            return Ok(InstrumentMethodStorage.SaveMethod(AggregatorManager.Instance.ActiveAggregator, methodName));
        }

        [HttpGet("params")]
        public IActionResult GetParams([FromQuery] int paramContext, int deviceContext)
        {
            var aggregator = AggregatorManager.Instance.ActiveAggregator;

            if (aggregator is null)
                return Ok(Array.Empty<ParamProxy>());

            var all = aggregator.Engine.Params.ToArray();

            // An engine parameter is kept only if AggregatorChannel.Filter accepts it for the
            // given parameter and device contexts, and each kept one is then turned into a proxy.
            var result = all.Where(p => AggregatorChannel.Filter(p, paramContext, deviceContext)).Select(p => ParamHelper.ToParamProxy(p)).ToArray();

            return Ok(result);
        }

        [Auth("modify_method_instr")]
        [HttpGet("param")]
        public IActionResult GetParam([FromQuery] string instrumentId, int instrumentIndex, string deviceId, int deviceNumber, string paramId)
        {
            var param = GetParameter(instrumentId, instrumentIndex, deviceId, deviceNumber, paramId);

            // A missing parameter gives 200 with a null body, not 404.
            return Ok(param is not null ? ParamHelper.ToParamProxy(param) : null);
        }

        [HttpPatch("setParam")]
        [Auth("modify_method_instr")]
        public IActionResult SetParam([FromBody] ParamProxy param)
        {
            // The target is found from the identifiers inside the posted proxy, so those fields
            // must match an existing parameter or the call fails with 400.
            var instance = GetParameter(param.InstrumentId, param.InstrumentIndex, param.DeviceId, param.DeviceNumber, param.Id);

            if (instance is null)
                return BadRequest("Parameter not exists");

            ParamHelper.CopyToParam(param, instance);

            // The response is rebuilt from the live parameter after the copy, so the client sees
            // the state the parameter now holds.
            return Ok(ParamHelper.ToParamProxy(instance));
        }

        [HttpPost("runMethod")]
        [Auth("modify_method_instr")]
        public IActionResult RunMethod(int startChannel)
        {
            var agr = AggregatorManager.Instance.ActiveAggregator;

            if (agr is null)
                return Problem("No ActiveAggregator");

            agr.Engine.RunMethod(startChannel);
            return Ok();
        }

        [HttpGet("startChannels")]
        public IActionResult GetStartChannels()
        {
            var agr = AggregatorManager.Instance.ActiveAggregator;

            if (agr is null)
                return Problem("No ActiveAggregator");

            var startChannels = agr.Engine.StartChannels.Select(ch => ch.ToStartChannelProxy()).ToArray();

            return Ok(startChannels);
        }

        private Param GetParameter(string instrumentId, int instrumentIndex, string deviceId, int deviceNumber, string paramId)
        {
            // Returns null when there is no active aggregator or when no instrument key matches
            // both id and index. Otherwise the matched instrument's parameter collection is
            // indexed by device id, device number and parameter id.
            var instrument = AggregatorManager.Instance.ActiveAggregator?.Engine.Instruments.FirstOrDefault(a => a.Key.Id == instrumentId && a.Key.Index == instrumentIndex);

            return instrument?.Value?.Params[deviceId, deviceNumber, paramId];
        }
        
        [HttpPost("start")]
        public IActionResult Start(int channel)
        {
            try
            {
                EventsLogger.Info(this, $"Выполняю команду Start({channel})");

                // Collects instruments waiting for an external start. Single-start sources are
                // checked by their one stage, and multiple-start sources by their stage at this
                // channel index.
                var waitingInstruments = AggregatorManager.Instance.ActiveAggregator.Engine.Instruments
                                                          .Select(i => i.Value)
                                                          .Where(i => i is ISingleStartSource d && d.InstrumentStage == InstrumentStage.WaitingForExternalStart
                                                                   || i is IMultipleStartSource s && s.Stage[channel] == InstrumentStage.WaitingForExternalStart)
                                                          .ToArray();

                // If some instruments are waiting, the channel is started with a filter that
                // accepts only those instruments. If none are, it is started with a null filter.
                if (waitingInstruments.Length > 0)
                    AggregatorManager.Instance.ActiveAggregator.Engine.StartChannels[channel].Start((_, i) => waitingInstruments.Contains(i));
                else
                    AggregatorManager.Instance.ActiveAggregator.Engine.StartChannels[channel].Start(null);

                return Ok(true);
            }
            catch (Exception ex)
            {
                // Any exception, including the null dereference when no aggregator is active, is
                // logged and turns into a 200 response whose body is false.
                EventsLogger.Error(this, ex, "{7485FE87-0E0E-4AE3-BBD1-F6C97324A71C}");
            }

            return Ok(false);
        }
        
        [HttpPost("stop")]
        public IActionResult Stop(int channel)
        {
            try
            {
                EventsLogger.Info(this, $"Выполняю команду Stop({channel})");

                // Engine.Stop is given channel + 1, so a request with channel 0 calls Stop(1).
                AggregatorManager.Instance.ActiveAggregator.Engine.Stop(channel + 1);

                return Ok(true);
            }
            catch (Exception ex)
            {
                EventsLogger.Error(this, ex, "{C267D820-B88D-4629-98C7-ABDD4FACF79D}");
            }

            return Ok(false);
        }
    }
}
