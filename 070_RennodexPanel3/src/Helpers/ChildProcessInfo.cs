namespace Rennodex.Panel3.Helpers
{
    /// <summary>
    /// One child process of the panel (profile, emulator or player) as the server state lists it.
    /// </summary>
    public class ChildProcessInfo
    {
        public string Kind { get; set; }
        public int Pid { get; set; }
        public string StartTime { get; set; }
        public double Memory { get; set; }
        public string Name { get; set; }
        public string ProfileId { get; set; }
        public string UserId { get; set; }
        public string AnlUrl { get; set; }
        public int Port { get; set; }
        public int GcPort { get; set; }
    }
}
