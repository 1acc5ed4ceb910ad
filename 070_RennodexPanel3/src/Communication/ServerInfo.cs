namespace Rennodex.Panel3.Communication
{
    /// <summary>
    /// Addresses of one central server, as the server posts them to /servercache/update and as the
    /// cache stores them per pnl_url. A record, so an entry equal to the stored one is recognised
    /// and not saved again.
    /// </summary>
    public record ServerInfo
    {
        public string pnl_url { get; set; }
        public string auth_url { get; set; }
        public string anl_url { get; set; }
        public string log_url { get; set; }
    }
}
