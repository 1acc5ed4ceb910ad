/*
 * ASP.NET Core middleware that adds CORS headers to every response. It answers OPTIONS preflight
 * requests itself with 200 and passes all other methods to the next step in the pipeline.
 */
using Rennodex.Converter.Logger;
using Microsoft.AspNetCore.Http.Features;

namespace Rennodex.Panel3;

public class RequestMiddleware
{
    private readonly RequestDelegate _next;

    public RequestMiddleware(RequestDelegate next, ILoggerFactory loggerFactory)
    {
        _next = next;
    }

    public async Task Invoke(HttpContext ctx)
    {
        // The allowed origin and headers echo what the request sent. If adding a header fails, the
        // failure is logged and the request still goes on.
        try
        {
            ctx.Response.Headers.Add("Access-Control-Allow-Origin", ctx.Request.Headers["Origin"]);
            ctx.Response.Headers.Add("Access-Control-Allow-Headers", ctx.Request.Headers["Access-Control-Request-Headers"]);
            ctx.Response.Headers.Add("Access-Control-Allow-Methods", "HEAD, GET, POST, PUT, PATCH, DELETE, OPTIONS");
            ctx.Response.Headers.Add("Access-Control-Allow-Credentials", "true");
            ctx.Response.Headers.Add("Access-Control-Allow-Private-Network", "true");
        }
        catch (Exception ex)
        {
            EventsLogger.Error(this, ex, "{7B5D6631-9411-468C-B3BF-8452C284B374}");
        }
        // OPTIONS is matched case-insensitively and ends the pipeline, so later middleware never
        // sees preflight requests.
        if (ctx.Request.Method.Equals("options", StringComparison.InvariantCultureIgnoreCase))
        {
            ctx.Response.StatusCode = 200;
            return;
        }
        await _next.Invoke(ctx);
    }
}
