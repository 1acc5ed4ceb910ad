using System.Globalization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel.Instrument.Aggregator.Nc.Analysing;

namespace Rennodex.Panel3.Helpers;

/// <summary>
/// Authorization of hub methods: <c>[Authorize("permission")]</c> names an Analytic 4 permission,
/// and the method runs only for a caller whose token (the Authorization header, or the
/// access_token a SignalR client sends in the query) grants it — the same check
/// <see cref="AuthAttribute"/> makes for controllers.
/// </summary>
public static class SignalRAuth
{
    private const string AuthorizationHeader = "Authorization";
    private const string AccessTokenQuery = "access_token";

    public static IServiceCollection AddSignalRAuth(this IServiceCollection services)
    {
        services.AddAuthorization();
        // Every policy name is a permission: a policy not configured otherwise is made for it.
        services.Replace(ServiceDescriptor.Singleton<IAuthorizationPolicyProvider, PermissionPolicyProvider>());
        return services;
    }

    /// <summary>
    /// A WebSocket client cannot send headers, so its token comes in the query; it is copied to
    /// the Authorization header of the connection's request, where the requirement reads it.
    /// </summary>
    public static void PrepareHeaders(HubCallerContext context)
    {
        var request = context.GetHttpContext()?.Request;
        if (request == null)
            return;
        var token = request.Query[AccessTokenQuery].FirstOrDefault();
        if (string.IsNullOrEmpty(request.Headers[AuthorizationHeader].FirstOrDefault()) && !string.IsNullOrEmpty(token))
            request.Headers[AuthorizationHeader] = token;
    }

    /// <summary>
    /// Texts sent to the caller follow the caller's language (the "culture" query value, else the
    /// first Accept-Language entry); without either the panel's culture stays.
    /// </summary>
    public static void SetCulture(HubCallerContext context)
    {
        var request = context.GetHttpContext()?.Request;
        if (request == null)
            return;
        var name = request.Query["culture"].FirstOrDefault()
                   ?? request.Headers.AcceptLanguage.FirstOrDefault()?.Split(',', ';').FirstOrDefault();
        if (string.IsNullOrWhiteSpace(name))
            return;
        try
        {
            var culture = CultureInfo.GetCultureInfo(name.Trim());
            CultureInfo.CurrentCulture = culture;
            CultureInfo.CurrentUICulture = culture;
        }
        catch (CultureNotFoundException)
        {
        }
    }

    internal static string GetToken(HttpContext context) =>
        context?.Request.Headers[AuthorizationHeader].FirstOrDefault()
        ?? context?.Request.Query[AccessTokenQuery].FirstOrDefault();

    private sealed class PermissionPolicyProvider(IOptions<AuthorizationOptions> options) : DefaultAuthorizationPolicyProvider(options)
    {
        public override async Task<AuthorizationPolicy> GetPolicyAsync(string policyName)
        {
            return await base.GetPolicyAsync(policyName)
                   ?? new AuthorizationPolicyBuilder().AddRequirements(new SignalRRequirement(policyName)).Build();
        }
    }
}

/// <summary>
/// Requirement of one permission; it is its own handler. The token is read from the current
/// request through <see cref="HttpContextAccessor"/>, which Startup sets.
/// </summary>
public class SignalRRequirement(string permission) : AuthorizationHandler<SignalRRequirement>, IAuthorizationRequirement
{
    public static IHttpContextAccessor HttpContextAccessor { get; set; }

    public string Permission { get; } = permission;

    protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, SignalRRequirement requirement)
    {
        var httpContext = (context.Resource as HubInvocationContext)?.Context.GetHttpContext() ?? HttpContextAccessor?.HttpContext;
        var token = SignalRAuth.GetToken(httpContext);
        if (!string.IsNullOrEmpty(token))
        {
            var user = AuthClientWrapper.Parse(ChromatogramUploader.AuthUrl, token);
            if (user?.permissions?.Contains(requirement.Permission) == true)
                context.Succeed(requirement);
        }
        return Task.CompletedTask;
    }
}
