/*
 * Serves diagnostic records over HTTP: a JSON stream of whole channels for a profile and time
 * range, the list of channel metadata, and the raw samples of one channel as a binary body. The
 * samples path takes a stream from DiagnosticReaderEx and copies it to the response, putting the
 * channel metadata in a header. It then disposes the stream and deletes the directory that holds
 * it, whether or not the copy succeeded. DiagnosticRequest is the body shared by both POST
 * actions.
 */
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel.Instrument.Aggregator.Nc;
using Rennodex.Panel3.Communication;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Text.Json;
using System.Threading.Tasks;


namespace Rennodex.Panel3.Controllers
{
    /// <summary>
    /// Request body for the POST actions; only the samples action uses channelId, while start and
    /// stop bound the time range.
    /// </summary>
    public class DiagnosticRequest
    {

        public string profileId { get; set; }

        public string channelId { get; set; }

        // Дата старта
        public DateTime start { get; set; }

        // Дата финиша
        public DateTime stop { get; set; }

    }

    [Route("diagnostic")]
    [ApiController]
    public class DiagnosticController(
        ) : ControllerBase
    {

        [HttpPost]
        public async IAsyncEnumerable<DiagnosticChannel> GetDiagnostic([FromBody] DiagnosticRequest request)
        {
            // The finally block runs when the enumeration completes or is abandoned by the client,
            // so the closing log entry is written in either case.
            try
            {
                EventsLogger.Debug(this, $"Запрос диагностики Start:{request.start}; Stop{request.stop}");
                var reader = new DiagnosticReader(request.profileId);
                EventsLogger.Debug(this, $"GetChannels Start:{request.start}; Stop: {request.stop}");
                // Each channel is yielded as it is enumerated, and ASP.NET Core writes an
                // IAsyncEnumerable result as a JSON array while iterating it.
                var channels = reader.GetChannels(request.start, request.stop);
                foreach (var item in channels)
                {
                    yield return item;
                }
            }
            finally
            {
                EventsLogger.Debug(this, $"Диагностика отправлена Start:{request.start}; Stop{request.stop}");
            }
        }

        [HttpGet("channels")]
        public DiagnosticChannelMetaData[] GetDiagnosticChannels([FromQuery] string profileId)
        {
            return ServiceChannel.GetDiagnosticChannels(profileId);

        }

        [HttpPost("samples")]
        public async Task GetChannelSamples([FromBody] DiagnosticRequest request)
        {
            // If either id is null or empty nothing is written, so the client receives an empty
            // 200 response.
            if (!string.IsNullOrEmpty(request.profileId) && !string.IsNullOrEmpty(request.channelId))
            {
                ServiceChannel.GetDiagnosticChannelSamples(request);

                // The same call fills meta, which ends up JSON-serialized in the X-channel-meta
                // header; a null stream means no record was found and leads to the 404 branch.
                var stream = DiagnosticReaderEx.GetChannelSamples(request.profileId, request.channelId, request.start, request.stop, out var meta);
                if (stream != null)
                {
                    Exception error = null;
                    try
                    {
                        EventsLogger.Info(this, $"Заливаю диагностику в Stream; Профиль: {request.profileId}; Канал {request.channelId}; Старт: {request.start}; Стоп: {request.stop}");

                        // Rewinds the stream so the copy starts from its first byte regardless of
                        // where the reader left it.
                        stream.Position = 0;

                        var bodyControlFeature = HttpContext.Features.Get<IHttpBodyControlFeature>();
                        if (bodyControlFeature != null)
                        {
                            bodyControlFeature.AllowSynchronousIO = true; // may want this for synchronous writes        
                        }

                        Response.StatusCode = 200;
                        Response.ContentType = "application/octet-stream";
                        // Browsers hide custom headers from cross-origin scripts unless they are
                        // listed here, so this exposes X-channel-meta to the client.
                        Response.Headers.Add("Access-Control-Expose-Headers", "X-channel-meta");
                        Response.Headers.Add("X-channel-meta", meta.JsonSerializeToString());

                        await stream.CopyToAsync(Response.Body);

                        EventsLogger.Info(this, $"Диагностика залита в Stream; Профиль: {request.profileId}; Канал {request.channelId}; Старт: {request.start}; Стоп: {request.stop}");
                    }
                    catch (Exception exc)
                    {
                        // The failure is held instead of rethrown at once, so the stream is still
                        // disposed and its directory removed first.
                        error = exc;
                    }
                    finally
                    {
                        // Disposal must come before the delete below, since an open file handle
                        // can keep the directory from being removed.
                        await stream.DisposeAsync();
                        try
                        {
                            // Recursively removes the whole directory that holds the stream's
                            // file, treating it as scratch space for this one response; a failure
                            // here is only logged.
                            Directory.Delete(Path.GetDirectoryName(stream.Name), true);
                        }
                        catch (Exception exc)
                        {
                            EventsLogger.Error(this, exc, "{008fd787-5542-4432-8ade-51dfefb82ab0}");
                        }
                    }

                    if (error != null)
                    {
                        // Rethrows the held exception with its original stack trace once cleanup
                        // is done.
                        ExceptionDispatchInfo.Capture(error).Throw();
                    }
                }
                else
                {
                    Response.StatusCode = 404;
                    await Response.WriteAsync("Диагностическая запись не найдена.");
                }
            }
        }

    }
}
