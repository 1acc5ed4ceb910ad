/*
 * Passes a URL to whatever action FollowLinkImplementer holds; if none is set, the call does
 * nothing.
 */
namespace Rennodex.Panel.Common.Helpers;

public static class LinkFollowingHelper
{
    public static Action<string> FollowLinkImplementer { get; set; }

    public static void FollowLink(string url)
    {
        FollowLinkImplementer?.Invoke(url);
    }
}
