/*
 * Pairs an Id with a display Name; both start as null.
 */
namespace Rennodex.Panel.Diagnostics.Proxy
{
    public class ChromatogramChannelProxy
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
