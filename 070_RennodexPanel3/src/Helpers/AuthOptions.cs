/*
 * An empty options class for a custom authentication scheme, and an IIdentity whose name, scheme
 * and authenticated flag are plain settable properties.
 */
using Microsoft.AspNetCore.Authentication;
using System.Security.Principal;

namespace Rennodex.Panel3.Helpers;

public class AuthOptions : AuthenticationSchemeOptions
{
    
}



public class AuthIdentity : IIdentity
{
    public string? AuthenticationType { get; set; }

    public bool IsAuthenticated { get; set; }

    public string? Name { get; set; }
}
