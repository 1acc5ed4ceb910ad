/*
 * Authorization filters that parse the request's Authorization header through AuthClientWrapper
 * against ChromatogramUploader.AuthUrl and let the request pass only when the parsed user's
 * permissions contain the role given to the attribute. In every other case they set a
 * ForbiddenResult, which stops the request before the action runs.
 */
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel.Instrument.Aggregator.Nc.Analysing;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Rennodex.Panel3.Helpers;

internal sealed class AuthAttribute(string role) : Attribute, IAuthorizationFilter
{

    public void OnAuthorization(AuthorizationFilterContext context)
    {
        // FirstOrDefault passes null when the header is absent, and the check below then treats
        // the request as forbidden unless Parse returns a user.
        var u = AuthClientWrapper.Parse(ChromatogramUploader.AuthUrl,
            context.HttpContext.Request.Headers["Authorization"].FirstOrDefault());
        // Both a failed parse (null user) and a user lacking the role end up forbidden.
        if (u != null && u.permissions.Contains(role))
        {

            return;
        }

        context.Result = new ForbiddenResult();
    }

    private readonly string _role = role;
}

public class AuthPermissionAttribute(string role) : Attribute, IAuthorizationFilter
{
    private readonly string _role = role;


    /// <summary>
    /// Same check as AuthAttribute, reading the role from the stored _role field.
    /// </summary>
    public void OnAuthorization(AuthorizationFilterContext context)
    {
        var headers = context.HttpContext.Request.Headers;
        var u = AuthClientWrapper.Parse(ChromatogramUploader.AuthUrl,
            headers["Authorization"].FirstOrDefault());
        if (u != null && u.permissions.Contains(_role))
        {
            return;
        }

        context.Result = new ForbiddenResult();
    }
}
