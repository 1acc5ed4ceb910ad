/*
 * An action result that reports 403 through StatusCode while its ExecuteResultAsync completes
 * without writing to the response.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;

namespace Rennodex.Panel3.Helpers;

internal class ForbiddenResult : IActionResult, IClientErrorActionResult
{
    public Task ExecuteResultAsync(ActionContext context)
    {
        return Task.CompletedTask;
    }

    public int? StatusCode => 403;
}
